using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using VpFrontend.Core.Services;
using VpFrontend.Core.Win32;

namespace VpFrontend.App.Helpers;

/// <summary>
/// Brings the frontend window back after play.
/// </summary>
public class WindowRestoreHelper
{
    private readonly IWin32 _win32;

    public WindowRestoreHelper(IWin32 win32)
    {
        _win32 = win32 ?? throw new ArgumentNullException(nameof(win32));
    }

    /// <summary>
    /// Shows the window in the snapshot's state (Normal without one), then activates it and brings
    /// it to the foreground, trying up to <paramref name="attempts"/> times,
    /// <paramref name="delayMs"/> apart, without blocking the UI thread.
    /// </summary>
    public void RestoreWindow(Window window, WindowRestoreSnapshot? snapshot, int attempts, int delayMs)
    {
        window.Show();
        window.WindowState = snapshot?.WindowState ?? WindowState.Normal;

        var remaining = Math.Max(1, attempts);
        if (BringToForeground(window) || --remaining == 0)
            return;

        var timer = new DispatcherTimer(DispatcherPriority.Normal, window.Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(Math.Max(1, delayMs))
        };
        timer.Tick += (_, _) =>
        {
            if (BringToForeground(window) || --remaining == 0)
                timer.Stop();
        };
        timer.Start();
    }

    private bool BringToForeground(Window window)
    {
        window.Activate();
        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd != IntPtr.Zero && _win32.SetForegroundWindow(hwnd))
            return true;

        LogService.Log("Frontend window not yet in the foreground");
        return false;
    }
}
