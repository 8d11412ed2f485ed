/*
 * Stops a VPinball process, moving from polite close requests to killing its whole process tree.
 * Every public overload leads into the private EnsureStopped, which returns at once for a null or
 * already-exited process. If a VpExitProcedure is supplied and the adapter is a ProcessAdapter,
 * the underlying Process is handed to that procedure; otherwise LegacyEnsureStopped runs.
 * Exceptions are logged rather than rethrown, so callers never see a failure from these methods.
 */
using System.Diagnostics;
using VpFrontend.Core.Services;
using VpFrontend.Core.Win32;

namespace VpFrontend.Core.Launch;

public static class VpProcessKiller
{
    public static readonly TimeSpan DefaultGracefulTimeout = TimeSpan.FromSeconds(10);

    public static void EnsureStopped(Process? process, TimeSpan gracefulTimeout)
    {
        // With no window finder, the legacy path skips the editor-window step and goes from
        // CloseMainWindow straight to the kill.
        EnsureStopped(process, gracefulTimeout, windowFinder: null);
    }

    public static void EnsureStopped(Process? process, TimeSpan gracefulTimeout, Win32WindowFinder? windowFinder)
    {
        if (process == null)
            return;

        // Wraps the Process for the adapter-based path. No exit procedure is passed, so this
        // overload always ends in LegacyEnsureStopped.
        EnsureStopped(new ProcessAdapter(process), gracefulTimeout, windowFinder, exitProcedure: null, VpExitStrategy.Both);
    }

    public static void EnsureStopped(IProcessAdapter? process, TimeSpan gracefulTimeout)
    {
        EnsureStopped(process, gracefulTimeout, windowFinder: null, exitProcedure: null, VpExitStrategy.Both);
    }

    public static void EnsureStopped(
        IProcessAdapter? process,
        TimeSpan gracefulTimeout,
        VpExitProcedure exitProcedure,
        VpExitStrategy strategy = VpExitStrategy.Both)
    {
        // If the adapter is not a ProcessAdapter, the legacy fallback runs here without a window
        // finder.
        EnsureStopped(process, gracefulTimeout, windowFinder: null, exitProcedure, strategy);
    }

    private static void EnsureStopped(
        IProcessAdapter? process,
        TimeSpan gracefulTimeout,
        Win32WindowFinder? windowFinder,
        VpExitProcedure? exitProcedure = null,
        VpExitStrategy strategy = VpExitStrategy.Both)
    {
        if (process == null)
            return;

        try
        {
            // Check if process already exited
            if (process.HasExited)
            {
                LogService.Log($"Process {process.Id} already exited");
                return;
            }

            // Use new exit procedure if available and process is ProcessAdapter
            if (exitProcedure != null)
            {
                LogService.Log($"Using VpExitProcedure for process {process.Id}");
                // Only a ProcessAdapter can supply the underlying Process that
                // ExecuteExitProcedure requires. Any other adapter takes the legacy path instead.
                if (process is ProcessAdapter adapter)
                {
                    var underlyingProcess = adapter.GetUnderlyingProcess();
                    // gracefulTimeout becomes the procedure's watchdog timeout before it kills the
                    // process tree.
                    exitProcedure.ExecuteExitProcedure(underlyingProcess, strategy, gracefulTimeout);
                }
                else
                {
                    // Fallback to legacy method if not ProcessAdapter
                    LogService.Log($"Process is not ProcessAdapter, falling back to legacy method");
                    LegacyEnsureStopped(process, gracefulTimeout, windowFinder);
                }
                // Returns after either branch so that the legacy sequence below never runs a
                // second time.
                return;
            }

            // Legacy method (for backward compatibility)
            LegacyEnsureStopped(process, gracefulTimeout, windowFinder);
        }
        catch (Exception ex)
        {
            LogService.LogError($"Error in EnsureStopped for process {process.Id}", ex);
        }
    }

    private static void LegacyEnsureStopped(
        IProcessAdapter process,
        TimeSpan gracefulTimeout,
        Win32WindowFinder? windowFinder)
    {
        try
        {
            // Try graceful shutdown via main window close
            if (process.MainWindowHandle != IntPtr.Zero)
            {
                LogService.Log($"Attempting graceful shutdown of process {process.Id} via CloseMainWindow");
                // A false result means no close request was delivered, so no time is spent
                // waiting.
                if (process.CloseMainWindow())
                {
                    // The timeout is clamped to at least 1 ms. For example, TimeSpan.Zero or 0.4
                    // ms truncates to 0 and becomes 1. Each wait can use the full timeout, so with
                    // a finder the process may run up to twice gracefulTimeout before the kill.
                    var timeout = Math.Max(1, (int)gracefulTimeout.TotalMilliseconds);
                    if (process.WaitForExit(timeout))
                    {
                        LogService.Log($"Process {process.Id} exited gracefully after CloseMainWindow");
                        return;
                    }
                    LogService.Log($"Process {process.Id} did not exit gracefully within {timeout}ms");
                }
                else
                {
                    LogService.Log($"CloseMainWindow returned false for process {process.Id}");
                }
            }
            else
            {
                LogService.Log($"Process {process.Id} has no main window handle");
            }

            // If CloseMainWindow didn't work and we have a window finder, try to send WM_CLOSE to the Editor window
            if (windowFinder != null && !process.HasExited)
            {
                try
                {
                    var editorWindow = windowFinder.FindVpEditorWindow(process.Id);
                    // If no editor window is found, nothing is sent and control falls through to
                    // the kill.
                    if (editorWindow.HasValue)
                    {
                        LogService.Log($"Found VP editor window (handle: {editorWindow.Value}), sending WM_CLOSE");
                        windowFinder.SendCloseToWindow(editorWindow.Value);
                        var timeout = Math.Max(1, (int)gracefulTimeout.TotalMilliseconds);
                        if (process.WaitForExit(timeout))
                        {
                            LogService.Log($"Process {process.Id} exited after sending WM_CLOSE to editor");
                            return;
                        }
                        LogService.Log($"Process {process.Id} did not exit after WM_CLOSE to editor");
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogError($"Error trying to close editor window for process {process.Id}", ex);
                    // Continue to Kill(true)
                }
            }

            // Final fallback: Kill the process tree
            if (!process.HasExited)
            {
                LogService.Log($"Killing process {process.Id} and its process tree");
                try
                {
                    // entireProcessTree also ends any child processes the game started.
                    process.Kill(entireProcessTree: true);
                    LogService.Log($"Process {process.Id} killed (entire tree)");
                }
                catch (InvalidOperationException)
                {
                    // Process already exited
                    LogService.Log($"Process {process.Id} already exited during kill attempt");
                }
            }
        }
        catch (Exception ex)
        {
            LogService.LogError($"Error in LegacyEnsureStopped for process {process.Id}", ex);
        }
    }
}
