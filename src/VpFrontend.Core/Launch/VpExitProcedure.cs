using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VpFrontend.Core.Win32;
using VpFrontend.Core.Services;

namespace VpFrontend.Core.Launch;

/// <summary>
/// Defines the strategy for closing VPX windows.
/// </summary>
public enum VpExitStrategy
{
    /// <summary>
    /// Send WM_CLOSE, then also send SC_CLOSE as a fallback.
    /// </summary>
    Both,

    /// <summary>
    /// Only send WM_CLOSE to windows.
    /// </summary>
    WmCloseOnly,

    /// <summary>
    /// Only send WM_SYSCOMMAND(SC_CLOSE) to windows.
    /// </summary>
    ScCloseOnly
}

/// <summary>
/// Orchestrates graceful shutdown of a VPX process and its windows/modals.
/// </summary>
public class VpExitProcedure
{
    /// <summary>
    /// Every window lookup and close message goes through this interface, so the shutdown order can
    /// be driven by a substitute in place of live windows.
    /// </summary>
    private readonly IWin32 _win32;

    // Win32 constants
    private const int GW_OWNER = 4;
    /// <summary>
    /// Standard Win32 dialog class; only windows of this class are closed ahead of the main
    /// windows.
    /// </summary>
    private const string DialogClassName = "#32770";

    /// <summary>
    /// Creates a new instance of <see cref="VpExitProcedure"/> with the specified Win32 interface.
    /// </summary>
    /// <param name="win32">The Win32 interface to use for window operations.</param>
    public VpExitProcedure(IWin32 win32)
    {
        _win32 = win32 ?? throw new ArgumentNullException(nameof(win32));
    }

    /// <summary>
    /// Safely gets the process ID, handling cases where process has exited.
    /// </summary>
    private int SafeGetProcessId(Process process)
    {
        // Reading Id on a process that has exited or never started can throw; returning 0 lets the
        // procedure go on and log without a pid.
        try
        {
            // Try to get Id via reflection first (works with partial mocks)
            var idProperty = process.GetType().GetProperty("Id");
            if (idProperty != null)
            {
                // Reading through reflection still calls the property getter, so an exited process
                // throws here exactly as direct access would.
                var id = idProperty.GetValue(process);
                if (id is int intId)
                    return intId;
            }
            
            // Fallback to direct access
            return process.Id;
        }
        catch (InvalidOperationException)
        {
            // Process has already exited
            return 0;
        }
        catch (Exception)
        {
            // Any other failure is also treated as "no pid" rather than aborting the shutdown.
            return 0;
        }
    }

    /// <summary>
    /// Safely checks if process has exited, handling cases where process has exited.
    /// </summary>
    private bool SafeHasExited(Process process)
    {
        // Reports true on any failure, so a process whose state cannot be read counts as gone and
        // is neither waited on nor killed.
        try
        {
            // Try to get HasExited via reflection first (works with partial mocks)
            var hasExitedProperty = process.GetType().GetProperty("HasExited");
            if (hasExitedProperty != null)
            {
                var hasExited = hasExitedProperty.GetValue(process);
                if (hasExited is bool boolHasExited)
                    return boolHasExited;
            }
            
            // Fallback to direct access
            return process.HasExited;
        }
        catch (InvalidOperationException)
        {
            // Process has already exited
            return true;
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// Default timeout for graceful shutdown (3 seconds).
    /// </summary>
    public static readonly TimeSpan DefaultWatchdogTimeout = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Executes the exit procedure for a VPX process.
    /// </summary>
    /// <param name="process">Process to exit.</param>
    /// <param name="strategy">Strategy to use for closing windows.</param>
    /// <param name="watchdogTimeout">Timeout for graceful shutdown (default: 3 seconds).</param>
    public void ExecuteExitProcedure(
        Process process,
        VpExitStrategy strategy = VpExitStrategy.Both,
        TimeSpan? watchdogTimeout = null)
    {
        if (process == null)
            throw new ArgumentNullException(nameof(process));

        // Read once up front, so later log lines still have the pid after the process exits; 0
        // means it could not be read.
        var pid = SafeGetProcessId(process);
        // Null falls back to the 3 second default; a zero or negative value is raised to 1 ms
        // further down.
        var timeout = watchdogTimeout ?? DefaultWatchdogTimeout;

        try
        {
            // 1. Check if process already exited (use SafeHasExited to handle exited processes)
            if (SafeHasExited(process))
            {
                // A pid of 0 is left out of the message rather than logged as "process 0".
                if (pid > 0)
                    LogService.Log($"Process {pid} already exited");
                else
                    LogService.Log("Process already exited");
                return;
            }

            if (pid > 0)
                LogService.Log($"Starting exit procedure for VPX process {pid} with strategy: {strategy}");
            else
                LogService.Log($"Starting exit procedure with strategy: {strategy}");

            // 2. Find all top-level windows for process
            var windows = _win32.GetTopLevelWindowsForPid(pid);
            if (pid > 0)
                LogService.Log($"Found {windows.Count} top-level windows for process {pid}");
            else
                LogService.Log($"Found {windows.Count} top-level windows");

            // 3. Identify modal dialogs (windows with the dialog class)
            var modalDialogs = IdentifyModalDialogs(windows, pid);

            // 4. Close modal dialogs first
            if (modalDialogs.Any())
            {
                // Dialogs are closed before the main windows, because a window that owns an open
                // modal dialog may not act on its own close request.
                LogService.Log($"Found {modalDialogs.Count} modal dialog(s), closing them first");
                foreach (var dialog in modalDialogs)
                {
                    // Dialogs are closed whether or not they are visible; main windows are
                    // filtered by visibility below.
                    CloseWindow(dialog, pid, strategy, isDialog: true);
                }
            }

            // 5. Close main window (visible, not a modal dialog)
            var mainWindows = windows.Except(modalDialogs)
                .Where(h => _win32.IsWindowVisible(h))
                .ToList();

            // The window list was taken before the dialogs closed, so a handle here may already be
            // destroyed; CloseWindow catches and logs that per window.
            if (mainWindows.Any())
            {
                LogService.Log($"Closing {mainWindows.Count} main window(s)");
                foreach (var window in mainWindows)
                {
                    CloseWindow(window, pid, strategy, isDialog: false);
                }
            }

            // 6. Graceful wait with timeout
            var timeoutMs = Math.Max(1, (int)timeout.TotalMilliseconds);
            LogService.Log($"Waiting up to {timeoutMs}ms for graceful exit");
            
            try
            {
                // WaitForExit can throw InvalidOperationException when the object has no process
                // attached; that is logged as an early exit.
                if (process.WaitForExit(timeoutMs))
                {
                    LogService.Log($"Process {pid} exited gracefully");
                    return;
                }
            }
            catch (InvalidOperationException)
            {
                // Process already exited during wait
                LogService.Log($"Process {pid} already exited during wait");
                return;
            }

            // 7. Timeout: escalate to Kill(true)
            if (!SafeHasExited(process))
            {
                LogService.Log($"Process {pid} did not exit within timeout, forcing termination");
                try
                {
                    // Passing true kills child processes too, so no helpers started by the
                    // simulator survive it.
                    process.Kill(true);
                    LogService.Log($"Process {pid} killed (entire tree)");
                }
                catch (InvalidOperationException)
                {
                    // Process already exited while we were trying to kill
                    LogService.Log($"Process {pid} already exited during kill attempt");
                }
            }
        }
        catch (InvalidOperationException)
        {
            // Process already exited
            LogService.Log($"Process {pid} already exited during exit procedure");
        }
        catch (Exception ex)
        {
            // Nothing is rethrown, so a failing shutdown never takes down the caller; check the
            // log for failures.
            LogService.LogError($"Error in exit procedure for process {pid}", ex);
        }
    }

    /// <summary>
    /// Identifies modal dialogs among the given windows.
    /// A window is considered a modal dialog if it has the standard dialog window class (#32770).
    /// </summary>
    private List<nint> IdentifyModalDialogs(IReadOnlyList<nint> windows, int pid)
    {
        // If the class lookup fails for a window, it is logged and treated as a main window rather
        // than a dialog.
        var dialogs = new List<nint>();

        foreach (var hwnd in windows)
        {
            try
            {
                var className = _win32.GetClassName(hwnd);

                // Ordinal, case-sensitive match against the dialog class.
                if (className == DialogClassName)
                {
                    var title = _win32.GetWindowText(hwnd);
                    LogService.Log($"  Found modal dialog: '{title}' (handle: {hwnd}, class: {className})");
                    dialogs.Add(hwnd);
                }
            }
            catch (Exception ex)
            {
                LogService.LogError($"Error checking window {hwnd} for dialog class", ex);
            }
        }

        return dialogs;
    }

    /// <summary>
    /// Closes a window using the specified strategy.
    /// </summary>
    private void CloseWindow(nint hwnd, int pid, VpExitStrategy strategy, bool isDialog)
    {
        try
        {
            // The title is read only for the log line; the close messages below do not depend on
            // it.
            var title = _win32.GetWindowText(hwnd);
            var windowType = isDialog ? "dialog" : "window";
            
            LogService.Log($"  Closing {windowType}: '{title}' (handle: {hwnd})");

            switch (strategy)
            {
                // The strategy only picks which close message is sent; the wait and the kill that
                // follow run for every strategy.
                case VpExitStrategy.WmCloseOnly:
                    LogService.Log($"    Sending WM_CLOSE to {hwnd}");
                    _win32.SendClose(hwnd);
                    break;

                case VpExitStrategy.ScCloseOnly:
                    LogService.Log($"    Sending WM_SYSCOMMAND(SC_CLOSE) to {hwnd}");
                    _win32.SendSysCommandClose(hwnd);
                    break;

                case VpExitStrategy.Both:
                // Unknown enum values get the same handling as Both.
                default:
                    // Try WM_CLOSE first
                    LogService.Log($"    Sending WM_CLOSE to {hwnd}");
                    // In Both, SC_CLOSE is still sent after WM_CLOSE, even if WM_CLOSE already
                    // closed the window.
                    _win32.SendClose(hwnd);
                    
                    // Small delay then also try SC_CLOSE as fallback
                    System.Threading.Thread.Sleep(50);
                    LogService.Log($"    Sending WM_SYSCOMMAND(SC_CLOSE) to {hwnd}");
                    // The 50 ms pause just before this blocks the calling thread, once for each
                    // window closed with Both.
                    _win32.SendSysCommandClose(hwnd);
                    break;
            }
        }
        catch (Exception ex)
        {
            LogService.LogError($"Error closing window {hwnd}", ex);
        }
    }
}
