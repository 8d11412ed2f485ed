using System.Diagnostics;
using System.IO;

namespace VpFrontend.Core.Launch;

/// <summary>
/// Starts the simulator on one table file and returns the running process; the caller owns it and
/// its shutdown.
/// </summary>
public static class VpLauncher
{
    public static Process LaunchTable(string vpinballExePath, string tablePath)
    {
        // By default the simulator starts minimized and plays the table straight away.
        return LaunchTable(vpinballExePath, tablePath, "-minimized -play", string.Empty);
    }

    public static Process LaunchTable(string vpinballExePath, string tablePath, string launchArgs, string optionalArgs)
    {
        if (string.IsNullOrWhiteSpace(vpinballExePath))
        {
            throw new ArgumentException("Exe path is required.", nameof(vpinballExePath));
        }

        if (!File.Exists(vpinballExePath))
        {
            throw new FileNotFoundException("VPinball exe not found.", vpinballExePath);
        }

        if (string.IsNullOrWhiteSpace(tablePath))
        {
            throw new ArgumentException("Table path is required.", nameof(tablePath));
        }

        if (!File.Exists(tablePath))
        {
            throw new FileNotFoundException("Table file not found.", tablePath);
        }

        // UseShellExecute is false, so the exe runs directly with its own folder as the working
        // directory.
        var process = Process.Start(BuildStartInfo(vpinballExePath, tablePath, launchArgs, optionalArgs));
        // Process.Start can return null instead of throwing; that case is turned into an exception
        // so callers never get null back.
        if (process == null)
        {
            throw new InvalidOperationException("Failed to start VPinball process.");
        }

        return process;
    }

    internal static ProcessStartInfo BuildStartInfo(string vpinballExePath, string tablePath)
    {
        return BuildStartInfo(vpinballExePath, tablePath, "-minimized -play", string.Empty);
    }

    internal static ProcessStartInfo BuildStartInfo(string vpinballExePath, string tablePath, string launchArgs, string optionalArgs)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = vpinballExePath,
            WorkingDirectory = Path.GetDirectoryName(vpinballExePath) ?? Environment.CurrentDirectory,
            UseShellExecute = false
        };

        // Add launch arguments (split by space)
        if (!string.IsNullOrWhiteSpace(launchArgs))
        {
            // Splitting on single spaces means quoted arguments containing spaces are broken
            // apart: "-a \"b c\"" gives three arguments.
            foreach (var arg in launchArgs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                startInfo.ArgumentList.Add(arg);
            }
        }

        // Add table path
        startInfo.ArgumentList.Add(tablePath);

        // Add optional arguments (split by space)
        if (!string.IsNullOrWhiteSpace(optionalArgs))
        {
            foreach (var arg in optionalArgs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                startInfo.ArgumentList.Add(arg);
            }
        }

        return startInfo;
    }
}
