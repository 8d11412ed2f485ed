/*
 * Checks that VpLauncher starts an executable in the executable's own folder with the table to
 * play. It also checks that a blank or missing executable or table path is rejected with an
 * exception.
 */
using VpFrontend.Core.Launch;
using Xunit;

namespace VpFrontend.Core.Tests;

public class LaunchTests
{
    [Fact]
    public void LaunchTable_StartsTheExeInItsFolderPlayingTheTable()
    {
        var folder = StandIn.NewFolder();
        var table = StandIn.CreateFile(folder);
        var argsFile = Path.Combine(folder, "args.txt");
        // The variable names the file where the stubs/simulator program writes the arguments it
        // received. The finally block clears it again so later tests do not inherit it.
        Environment.SetEnvironmentVariable(StandIn.ArgsFileVariable, argsFile);
        try
        {
            var process = VpLauncher.LaunchTable(StandIn.ExePath, table);
            try
            {
                Assert.True(StandIn.WaitUntil(() => File.Exists(argsFile)));
                // The arguments must be exactly -minimized, -play and the table path, in that
                // order.
                Assert.Equal(new[] { "-minimized", "-play", table }, File.ReadAllLines(argsFile));
                Assert.Equal(Path.GetDirectoryName(StandIn.ExePath), process.StartInfo.WorkingDirectory);
                Assert.False(process.HasExited);
            }
            finally
            {
                StandIn.Stop(process);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable(StandIn.ArgsFileVariable, null);
        }
    }

    [Fact]
    public void LaunchTable_RejectsBlankOrMissingExeAndTable()
    {
        var folder = StandIn.NewFolder();
        var table = StandIn.CreateFile(folder);
        var missing = Path.Combine(folder, "missing");

        // For both the executable and the table, a blank path raises ArgumentException and a path
        // to an absent file raises FileNotFoundException.
        Assert.Throws<ArgumentException>(() => VpLauncher.LaunchTable(" ", table));
        Assert.Throws<FileNotFoundException>(() => VpLauncher.LaunchTable(missing, table));
        Assert.Throws<ArgumentException>(() => VpLauncher.LaunchTable(StandIn.ExePath, ""));
        Assert.Throws<FileNotFoundException>(() => VpLauncher.LaunchTable(StandIn.ExePath, missing));
    }
}
