using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using VpFrontend.Core.Models;
using VpFrontend.Core.Services;
using VpFrontend.Core.Win32;

namespace VpFrontend.App.Helpers;

/// <summary>
/// Captures the simulator's player window into a screenshot beside the table file.
/// </summary>
public class ScreenshotService
{
    private readonly IWin32 _win32 = new Win32Impl();
    private readonly Win32WindowFinder _windowFinder;

    public ScreenshotService()
    {
        _windowFinder = new Win32WindowFinder(_win32);
    }

    /// <summary>
    /// A running process named as one of the profiles' executables, or null.
    /// </summary>
    public Process? FindRunningVpProcess(IEnumerable<ExecutableProfile> executables)
    {
        foreach (var name in executables.Select(e => Path.GetFileNameWithoutExtension(e.ExePath))
                     .Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var process = Process.GetProcessesByName(name).FirstOrDefault(p => !p.HasExited);
            if (process != null)
                return process;
        }

        return null;
    }

    /// <summary>
    /// Saves the player window's picture as the table's name with the format's extension (jpg, else
    /// png) beside the table file, where TableImageResolver finds it. Returns the path, or null
    /// when nothing could be captured.
    /// </summary>
    public string? CaptureAndSave(Process process, string tablePath, string format)
    {
        try
        {
            var playerWindow = _windowFinder.FindVpPlayerWindow(process.Id);
            if (playerWindow == null || !_win32.GetWindowRect(playerWindow.Value, out var left, out var top, out var right, out var bottom)
                || right <= left || bottom <= top)
            {
                LogService.Log($"No player window to capture for process {process.Id}");
                return null;
            }

            var jpeg = format.Equals("jpg", StringComparison.OrdinalIgnoreCase) || format.Equals("jpeg", StringComparison.OrdinalIgnoreCase);
            var path = Path.Combine(Path.GetDirectoryName(tablePath)!,
                Path.GetFileNameWithoutExtension(tablePath) + (jpeg ? ".jpg" : ".png"));

            using var bitmap = new Bitmap(right - left, bottom - top);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(left, top, 0, 0, bitmap.Size);
            }

            bitmap.Save(path, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
            LogService.Log($"Screenshot saved to {path}");
            return path;
        }
        catch (Exception ex)
        {
            LogService.LogError("Screenshot failed", ex);
            return null;
        }
    }
}
