/*
 * Checks VpProcessKiller.EnsureStopped with a VpExitProcedure acting on FakeWin32 windows of a
 * real process. It also checks the overload that takes a Process directly.
 */
using System.Diagnostics;
using VpFrontend.Core.Launch;
using Xunit;

namespace VpFrontend.Core.Tests;

public class StopTests
{
    [Fact]
    public void ExitProcedure_ClosesDialogsBeforeMainWindows_ThenKillsTheProcessAfterTheTimeout()
    {
        var process = StandIn.Launch();
        try
        {
            // 1 is the editor, 2 a dialog listed after it, 3 a hidden helper window, 4 the player.
            var win32 = new FakeWin32 { Windows = pid => pid == process.Id ? new nint[] { 1, 2, 3, 4 } : Array.Empty<nint>() };
            win32.Classes[2] = "#32770";
            win32.Hidden.Add(3);
            var timeout = TimeSpan.FromMilliseconds(300);
            var watch = Stopwatch.StartNew();

            // FakeWin32 only records the close messages, so the process never closes.
            // EnsureStopped must therefore wait the full timeout and then kill it.
            VpProcessKiller.EnsureStopped(new ProcessAdapter(process), timeout, new VpExitProcedure(win32), VpExitStrategy.Both);

            Assert.True(watch.Elapsed >= timeout);
            Assert.True(process.HasExited);
            // The dialog (2) comes before the visible main windows, which follow in listed order,
            // and each window gets WM_CLOSE and then SC_CLOSE. The hidden window 3 gets nothing.
            Assert.Equal(
                new[] { "WM_CLOSE 2", "SC_CLOSE 2", "WM_CLOSE 1", "SC_CLOSE 1", "WM_CLOSE 4", "SC_CLOSE 4" },
                win32.Calls);
        }
        finally
        {
            StandIn.Stop(process);
        }
    }

    [Fact]
    public void ExitProcedure_SendsNothingToAnExitedProcess()
    {
        var process = StandIn.Launch();
        // The process is stopped before EnsureStopped runs, so no message may reach the window the
        // fake still lists.
        StandIn.Stop(process);
        var win32 = new FakeWin32 { Windows = _ => new nint[] { 1 } };

        VpProcessKiller.EnsureStopped(new ProcessAdapter(process), TimeSpan.FromSeconds(1), new VpExitProcedure(win32));

        Assert.Empty(win32.Calls);
    }

    [Fact]
    public void OlderPath_StopsARunningProcess()
    {
        var process = StandIn.Launch();
        try
        {
            // Passing the Process with no exit procedure must still end it within the wait below.
            VpProcessKiller.EnsureStopped(process, TimeSpan.FromMilliseconds(200));

            Assert.True(process.WaitForExit(5000));
        }
        finally
        {
            StandIn.Stop(process);
        }
    }
}
