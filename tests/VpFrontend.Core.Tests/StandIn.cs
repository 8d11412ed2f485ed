/*
 * Shared test helpers. They find stubs/simulator by walking up from the test output folder, create
 * temporary folders and empty table files, launch the program on a table, stop it, and poll
 * conditions with a timeout. Test parallelization is off for the assembly because tests set a
 * process-wide environment variable and launch processes.
 */
using System.Diagnostics;
using VpFrontend.Core.Launch;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VpFrontend.Core.Tests;

/// <summary>
/// Launches the simulator stand-in in stubs/ on a table file in a fresh temporary folder.
/// </summary>
internal static class StandIn
{
    public const string ArgsFileVariable = "VP_STANDIN_ARGS_FILE";

    public static string ExePath { get; } = FindExe();

    public static string NewFolder() => Directory.CreateTempSubdirectory("vpfrontend-tests-").FullName;

    public static string CreateFile(string folder, string name = "Test Table.vpx")
    {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, string.Empty);
        return path;
    }

    public static Process Launch() => VpLauncher.LaunchTable(ExePath, CreateFile(NewFolder()));

    public static void Stop(Process process)
    {
        try
        {
            // Killing the whole tree also ends any child processes. The InvalidOperationException
            // thrown for a process that has already exited is ignored, so tests can call Stop
            // again on a stopped process.
            process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException)
        {
        }

        process.WaitForExit();
    }

    /// <summary>
    /// Polls every 10 ms and returns false once more than timeoutMs has passed (5000 by default),
    /// so a failing condition ends as a false assert instead of a hang.
    /// </summary>
    public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs)
                return false;
            Thread.Sleep(10);
        }

        return true;
    }

    private static string FindExe()
    {
        // Every ancestor folder up to the root is tried, so a stubs folder higher in the tree is
        // found from any output folder.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var exe = Path.Combine(dir.FullName, "stubs", "simulator");
            if (File.Exists(exe))
                return exe;
        }

        throw new FileNotFoundException("stubs/simulator not found above the test folder.");
    }
}
