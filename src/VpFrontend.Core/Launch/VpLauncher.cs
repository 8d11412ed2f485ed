/*
 * Starts VPinball on a table file. The public overloads check that both paths are non-blank and
 * exist on disk, then pass the start description from BuildStartInfo to Process.Start. Arguments
 * are placed in ArgumentList in a fixed order: the launch arguments, then the table path, then the
 * optional arguments. SplitArguments splits both argument strings. The two-path overloads use
 * "-minimized -play" as launch arguments and no optional arguments.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace VpFrontend.Core.Launch;

public static class VpLauncher
{
    public static Process LaunchTable(string vpinballExePath, string tablePath)
    {
        // Same defaults as the two-path BuildStartInfo, so launching and building agree.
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

        // Process.Start may return null instead of a process, so that case is turned into an
        // exception and callers always receive a live Process or an exception.
        var process = Process.Start(BuildStartInfo(vpinballExePath, tablePath, launchArgs, optionalArgs));
        if (process == null)
        {
            throw new InvalidOperationException("Failed to start VPinball process.");
        }

        return process;
    }

    /// <summary>
    /// Builds the start description without starting anything, so the argument layout can be
    /// inspected on its own.
    /// </summary>
    internal static ProcessStartInfo BuildStartInfo(string vpinballExePath, string tablePath)
    {
        return BuildStartInfo(vpinballExePath, tablePath, "-minimized -play", string.Empty);
    }

    internal static ProcessStartInfo BuildStartInfo(string vpinballExePath, string tablePath, string launchArgs, string optionalArgs)
    {
        // Running from the exe's folder makes relative paths opened by the child resolve there.
        // GetDirectoryName returns null for a root path, hence the fallback to the current
        // directory.
        var startInfo = new ProcessStartInfo
        {
            FileName = vpinballExePath,
            WorkingDirectory = Path.GetDirectoryName(vpinballExePath) ?? Environment.CurrentDirectory,
            UseShellExecute = false
        };

        // Add launch arguments (split by white space outside double quotes)
        if (!string.IsNullOrWhiteSpace(launchArgs))
        {
            // A quoted value stays one argument without its quotes: "-a \"b c\"" gives two.
            foreach (var arg in SplitArguments(launchArgs))
            {
                startInfo.ArgumentList.Add(arg);
            }
        }

        // Add table path
        startInfo.ArgumentList.Add(tablePath);

        // Add optional arguments (split the same way)
        if (!string.IsNullOrWhiteSpace(optionalArgs))
        {
            // Optional arguments always come after the table path, so they never sit between the
            // launch switches and the table.
            foreach (var arg in SplitArguments(optionalArgs))
            {
                startInfo.ArgumentList.Add(arg);
            }
        }

        return startInfo;
    }

    private static IEnumerable<string> SplitArguments(string arguments)
    {
        // Each match is a run of unquoted characters and quoted spans with no whitespace between
        // them, and all quote characters are then removed. For example, `x"y z"w` gives one
        // argument `xy zw`. An unclosed quote runs to the end of the string, so `"a b` gives `a
        // b`, and `""` gives an empty argument.
        return Regex.Matches(arguments, "(?:[^\\s\"]+|\"[^\"]*\"?)+").Select(match => match.Value.Replace("\"", string.Empty));
    }
}
