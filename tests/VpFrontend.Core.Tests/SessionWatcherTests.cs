/*
 * Drives VpSessionWatcher with FakeWin32 and a real running process, and the fake lists the player
 * window only while a test-controlled condition holds. One test expects PlayerWindowDestroyed
 * exactly once when the player disappears, and expects polling to stop afterwards. The other
 * expects no event when the process exits first.
 */
using System.Diagnostics;
using VpFrontend.Core.Launch;
using VpFrontend.Core.Win32;
using Xunit;

namespace VpFrontend.Core.Tests;

public class SessionWatcherTests
{
    private const nint Editor = 1;
    private const nint Player = 2;

    /// <summary>
    /// The handler counts events with Interlocked and the returned function reads the counter with
    /// Volatile.Read, so the test thread sees increments made by the handler.
    /// </summary>
    private static (VpSessionWatcher Watcher, FakeWin32 Win32, Func<int> Raised) Watch(Process process, Func<bool> playerShown)
    {
        var win32 = new FakeWin32
        {
            Windows = pid => pid == process.Id && playerShown() ? new[] { Editor, Player } : new[] { Editor }
        };
        win32.Titles[Editor] = "Visual Pinball - [Test Table]";
        win32.Titles[Player] = "Visual Pinball Player";
        var watcher = new VpSessionWatcher(new Win32WindowFinder(win32), 10);
        var raised = 0;
        watcher.PlayerWindowDestroyed += (_, _) => Interlocked.Increment(ref raised);
        watcher.StartWatching(process);
        return (watcher, win32, () => Volatile.Read(ref raised));
    }

    [Fact]
    public void PlayerWindowGoneWhileTheProcessRuns_RaisesTheEventOnce()
    {
        var process = StandIn.Launch();
        var playerShown = true;
        var (watcher, win32, raised) = Watch(process, () => Volatile.Read(ref playerShown));
        try
        {
            // Waiting for a first query ensures the watcher has seen the player before the player
            // is removed.
            Assert.True(StandIn.WaitUntil(() => win32.WindowQueries > 0));
            Volatile.Write(ref playerShown, false);

            Assert.True(StandIn.WaitUntil(() => raised() > 0));
            // The query count is recorded before the sleep and compared after it. This shows the
            // watcher stops polling once it has raised the event, not just that it raised the
            // event once.
            var queries = win32.WindowQueries;
            Thread.Sleep(200);
            Assert.Equal(1, raised());
            Assert.Equal(queries, win32.WindowQueries);
            Assert.False(process.HasExited);
        }
        finally
        {
            watcher.Dispose();
            StandIn.Stop(process);
        }
    }

    [Fact]
    public void ProcessExitingFirst_EndsTheWatchWithoutTheEvent()
    {
        var process = StandIn.Launch();
        // The player is listed only until the process exits, so the player vanishes at the moment
        // the process ends. The watcher must treat this as an exit and not as a destroyed player.
        var (watcher, win32, raised) = Watch(process, () => !process.HasExited);
        try
        {
            Assert.True(StandIn.WaitUntil(() => win32.WindowQueries > 0));
            StandIn.Stop(process);
            Thread.Sleep(200);

            Assert.Equal(0, raised());
        }
        finally
        {
            watcher.Dispose();
        }
    }
}
