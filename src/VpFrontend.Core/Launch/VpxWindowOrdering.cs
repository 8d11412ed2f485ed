using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VpFrontend.Core.Launch;

/// <summary>
/// Manages Z-order (window ordering) of VPX windows after launch.
/// 
/// Why wait before identifying playfield:
/// - VPinball creates windows asynchronously after process start
/// - The playfield window may not be created immediately when the process starts
/// - We need to wait for the window to be fully materialized before we can:
///   1. Verify it's visible
///   2. Calculate its dimensions to determine which is the playfield (largest window)
///   3. Perform Z-order operations on it
/// 
/// Z-order challenge with large windows:
/// - The playfield window can be very large (e.g., 1256x822 on a 1366x768 display)
/// - When it's on top, it covers the editor window completely
/// 
/// The solution: Manage Z-order after launch:
/// 1. Identify the playfield and editor windows explicitly
/// 2. Move the playfield window to bottom (HWND_BOTTOM) to reduce its visual blocking
/// 3. Move the editor window to bottom (HWND_BOTTOM)
/// 4. Frontend window is positioned on top of everything (HWND_TOP)
/// 5. This ensures all windows are managed in the correct order
/// 
/// All operations use SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE to avoid affecting
/// size/position or window focus.
/// </summary>
public class VpxWindowOrdering
{
    /// <summary>
    /// All window queries and moves go through this interface, so the ordering can run with a
    /// substitute in tests.
    /// </summary>
    private readonly Win32.IWin32 _win32;

    // Win32 constants
    private static readonly nint HWND_BOTTOM = new nint(1);
    private static readonly nint HWND_TOP = new nint(0);
    /// <summary>
    /// Declared but not used by the ordering below.
    /// </summary>
    private static readonly nint HWND_TOPMOST = new nint(-1);
    private static readonly nint HWND_NOTOPMOST = new nint(-2);
    /// <summary>
    /// SW_SHOW is declared but unused; only SW_RESTORE is sent.
    /// </summary>
    private const int SW_SHOW = 5;
    private const int SW_RESTORE = 9;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOACTIVATE = 0x0010;

    // Detection constants
    private const int MaxDetectionAttempts = 20; // 20 * 100ms = 2 seconds
    /// <summary>
    /// Together with 20 attempts this bounds the wait at about 2 seconds, plus the time each scan
    /// takes.
    /// </summary>
    private const int DetectionDelayMs = 100;

    /// <summary>
    /// Creates a new instance of <see cref="VpxWindowOrdering"/> with the specified Win32 interface.
    /// </summary>
    /// <param name="win32">The Win32 interface to use for window operations.</param>
    public VpxWindowOrdering(Win32.IWin32 win32)
    {
        // A null interface fails here, at construction, rather than at the first window
        // operation.
        _win32 = win32 ?? throw new ArgumentNullException(nameof(win32));
    }

    /// <summary>
    /// Creates an instance with the default Win32 implementation.
    /// </summary>
    /// <returns>A new <see cref="VpxWindowOrdering"/> instance.</returns>
    public static VpxWindowOrdering Create()
    {
        return new VpxWindowOrdering(new Win32.Win32Impl());
    }

    /// <summary>
    /// Applies Z-order management after launching a VPX process.
    /// 
    /// Strategy:
    /// 1. Identify the playfield window and editor windows explicitly
    /// 2. Move editor windows to bottom
    /// 3. Move the playfield window to bottom to reduce its visual blocking (especially important for large windows)
    /// 4. Frontend window is positioned on top of everything
    /// 
    /// This ensures that the large playfield window doesn't cover the frontend,
    /// and the frontend remains visible and accessible.
    /// </summary>
    public async Task ApplyLaunchWindowOrderingAsync(Process vpxProcess, nint frontendHwnd)
    {
        if (vpxProcess == null)
            throw new ArgumentNullException(nameof(vpxProcess));

        // With no frontend handle there is nothing to raise, so none of the simulator windows are
        // moved either.
        if (frontendHwnd == IntPtr.Zero)
        {
            Services.LogService.Log("Warning: Frontend window handle is zero, skipping Z-order management");
            return;
        }

        try
        {
            Services.LogService.Log($"Starting Z-order management for VPX process (PID: {vpxProcess.Id})");

            // Step 1: Wait for VPX windows to be created
            var windows = await WaitForVpxWindowsAsync(vpxProcess);
            // An empty list means either the process exited or no window became visible within
            // about 2 seconds.
            if (windows.Count == 0)
            {
                Services.LogService.Log("No VPX windows found after waiting, skipping Z-order management");
                return;
            }

            Services.LogService.Log($"Found {windows.Count} VPX window(s)");

            // Step 2: Identify playfield window explicitly
            var playfieldHwnd = IdentifyPlayfieldWindow(windows);
            
            // Step 3: Identify editor windows (all except playfield)
            var editorWindows = IdentifyEditorWindows(windows, playfieldHwnd);
            
            Services.LogService.Log($"Identified playfield: {playfieldHwnd}, editor windows: {editorWindows.Count}");

            // Step 4: Apply Z-order management
            ApplyZOrder(playfieldHwnd, editorWindows, frontendHwnd);

            Services.LogService.Log("Z-order management completed successfully");
        }
        catch (Exception ex)
        {
            Services.LogService.LogError("Error in ApplyLaunchWindowOrdering", ex);
            // Don't throw - Z-order management is optional, launch should continue
        }
    }

    /// <summary>
    /// Waits for VPX windows to be created and available.
    /// </summary>
    private async Task<List<nint>> WaitForVpxWindowsAsync(Process vpxProcess)
    {
        var windows = new List<nint>();
        var attempt = 0;

        while (attempt < MaxDetectionAttempts)
        {
            // Stops polling once the process exits; otherwise reading Id on the next line would
            // throw.
            if (vpxProcess.HasExited)
            {
                Services.LogService.Log("VPX process exited while waiting for windows");
                break;
            }

            var currentWindows = _win32.GetTopLevelWindowsForPid(vpxProcess.Id);
            // Only visible windows count; hidden windows created early would otherwise end the
            // wait before the playfield shows.
            windows = currentWindows.Where(hwnd => _win32.IsWindowVisible(hwnd)).ToList();

            // The loop stops at the first visible window, so windows created after it are not
            // reordered.
            if (windows.Count > 0)
            {
                Services.LogService.Log($"Found {windows.Count} visible VPX window(s) after {attempt + 1} attempt(s)");
                break;
            }

            await Task.Delay(DetectionDelayMs);
            attempt++;
        }

        return windows;
    }

    /// <summary>
    /// Identifies the playfield window among the given windows.
    /// The playfield is typically the largest visible window.
    /// When there's only one window, it's considered the playfield.
    /// </summary>
    private nint? IdentifyPlayfieldWindow(List<nint> windows)
    {
        // Returns null for an empty list; the callers treat null as "no playfield".
        if (windows.Count == 0)
            return null;

        // If there's only one window, that's the playfield
        if (windows.Count == 1)
        {
            // A single window counts as the playfield even if its size could not be read.
            return windows[0];
        }

        nint? playfieldHwnd = null;
        // Starting at 0 means windows of zero or negative size, or whose rect could not be read,
        // are never picked; if none qualify, the result is null.
        long maxArea = 0;

        // Find the largest window (playfield is usually much larger than editor)
        foreach (var hwnd in windows)
        {
            if (_win32.GetWindowRect(hwnd, out var left, out var top, out var right, out var bottom))
            {
                var width = right - left;
                var height = bottom - top;

                if (width > 0 && height > 0)
                {
                    // Widened to long before multiplying so very large sizes cannot overflow int.
                    // Example: 1256 x 822 gives an area of 1,032,432.
                    var area = (long)width * height;

                    // Strictly greater, so when two windows have the same area the first one in
                    // the list is kept.
                    if (area > maxArea)
                    {
                        maxArea = area;
                        playfieldHwnd = hwnd;
                    }
                }
            }
        }

        return playfieldHwnd;
    }

    /// <summary>
    /// Identifies editor windows (all windows except the playfield).
    /// </summary>
    private List<nint> IdentifyEditorWindows(List<nint> windows, nint? playfieldHwnd)
    {
        var editorWindows = new List<nint>();

        foreach (var hwnd in windows)
        {
            // With no playfield, every window counts as an editor window.
            if (playfieldHwnd.HasValue && hwnd == playfieldHwnd.Value)
            {
                // This is the playfield, skip it
                continue;
            }

            // This is an editor window
            editorWindows.Add(hwnd);
        }

        return editorWindows;
    }

    /// <summary>
    /// Applies Z-order to VPX windows.
    /// Strategy: Move both playfield and editor windows to bottom, then
    /// position the frontend window on top.
    /// </summary>
    private void ApplyZOrder(nint? playfieldHwnd, List<nint> editorWindows, nint frontendHwnd)
    {
        // Move editor windows to bottom first
        foreach (var editorHwnd in editorWindows)
        {
            Services.LogService.Log($"Pushing editor window {editorHwnd} to bottom of Z-order");
            _win32.SetWindowPos(editorHwnd, HWND_BOTTOM, 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        // Move playfield window to bottom (it's often very large and covers the editor)
        if (playfieldHwnd.HasValue && playfieldHwnd.Value != IntPtr.Zero)
        {
            Services.LogService.Log($"Pushing playfield window {playfieldHwnd.Value} to bottom of Z-order");
            // First, restore it
            _win32.ShowWindow(playfieldHwnd.Value, SW_RESTORE);
            // Then move it to bottom
            _win32.SetWindowPos(playfieldHwnd.Value, HWND_BOTTOM, 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        // Ensure frontend window is on top
        Services.LogService.Log($"Positioning frontend window {frontendHwnd} on top");
        // SWP_NOACTIVATE raises the frontend without giving it focus; HWND_TOP is not topmost, so
        // windows that are topmost can still cover it.
        _win32.SetWindowPos(frontendHwnd, HWND_TOP, 0, 0, 0, 0,
            SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
    }
}
