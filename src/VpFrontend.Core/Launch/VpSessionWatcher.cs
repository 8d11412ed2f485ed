using System.Diagnostics;
using VpFrontend.Core.Services;
using VpFrontend.Core.Win32;

namespace VpFrontend.Core.Launch;

/// <summary>
/// Watches a running simulator in the background and reports when its player window has gone
/// while the process lingers on, so the frontend can come back and stop it.
/// </summary>
public class VpSessionWatcher : IDisposable
{
    private readonly Win32WindowFinder _windowFinder;
    private readonly int _pollDelayMs;
    private readonly object _sync = new();
    private CancellationTokenSource? _watchCancellation;

    /// <summary>
    /// Raised once per watch, on a background thread.
    /// </summary>
    public event EventHandler? PlayerWindowDestroyed;

    public VpSessionWatcher(Win32WindowFinder windowFinder, int pollDelayMs)
    {
        _windowFinder = windowFinder ?? throw new ArgumentNullException(nameof(windowFinder));
        _pollDelayMs = Math.Max(1, pollDelayMs);
    }

    /// <summary>
    /// Ends any earlier watch and starts watching the given process.
    /// </summary>
    public void StartWatching(Process process)
    {
        if (process == null)
            throw new ArgumentNullException(nameof(process));

        var cancellation = new CancellationTokenSource();
        lock (_sync)
        {
            _watchCancellation?.Cancel();
            _watchCancellation = cancellation;
        }

        _ = Task.Run(() => WatchAsync(process, cancellation.Token));
    }

    public void StopWatching()
    {
        lock (_sync)
        {
            _watchCancellation?.Cancel();
            _watchCancellation = null;
        }
    }

    public void Dispose()
    {
        StopWatching();
    }

    private async Task WatchAsync(Process process, CancellationToken token)
    {
        var playerWindowSeen = false;
        try
        {
            while (!token.IsCancellationRequested)
            {
                // A process that has exited ends the watch; its own Exited event brings the
                // frontend back.
                if (process.HasExited)
                {
                    LogService.Log("Session watcher: process exited, watching stopped");
                    return;
                }

                if (_windowFinder.FindVpPlayerWindow(process.Id).HasValue)
                {
                    playerWindowSeen = true;
                }
                else if (playerWindowSeen && !process.HasExited)
                {
                    LogService.Log($"Session watcher: player window of process {process.Id} is gone");
                    if (!token.IsCancellationRequested)
                        PlayerWindowDestroyed?.Invoke(this, EventArgs.Empty);
                    return;
                }

                await Task.Delay(_pollDelayMs, token);
            }
        }
        catch (OperationCanceledException)
        {
            // StopWatching or a new StartWatching ended this watch.
        }
        catch (Exception ex)
        {
            LogService.LogError("Session watcher failed", ex);
        }
    }
}
