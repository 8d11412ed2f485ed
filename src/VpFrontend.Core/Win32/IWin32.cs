using System;
using System.Collections.Generic;

namespace VpFrontend.Core.Win32;

/// <summary>
/// Interface for Win32 API operations used by VpExitProcedure.
/// This allows for unit testing by mocking Win32 behavior.
/// </summary>
public interface IWin32
{
    /// <summary>
    /// Gets all top-level windows for a specific process ID.
    /// </summary>
    IReadOnlyList<nint> GetTopLevelWindowsForPid(int pid);

    /// <summary>
    /// Gets the text/title of a window.
    /// </summary>
    string GetWindowText(nint hwnd);

    /// <summary>
    /// Checks if a window is visible.
    /// </summary>
    bool IsWindowVisible(nint hwnd);

    /// <summary>
    /// Sends WM_CLOSE message to a window.
    /// </summary>
    nint SendClose(nint hwnd);

    /// <summary>
    /// Sends SC_CLOSE system command to a window.
    /// </summary>
    nint SendSysCommandClose(nint hwnd);

    /// <summary>
    /// Gets the window class name (used to identify modal dialogs).
    /// </summary>
    string GetClassName(nint hwnd);

    /// <summary>
    /// Gets a window associated with a window (e.g., owner window).
    /// </summary>
    nint GetWindow(nint hwnd, uint uCmd);

    /// <summary>
    /// Sets the foreground window.
    /// </summary>
    bool SetForegroundWindow(nint hwnd);

    /// <summary>
    /// Shows or hides a window.
    /// </summary>
    bool ShowWindow(nint hwnd, int nCmdShow);

    /// <summary>
    /// Changes the position and dimensions of a window in the Z-order.
    /// </summary>
    bool SetWindowPos(nint hwnd, nint hwndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

    /// <summary>
    /// Gets the dimensions of a window rectangle.
    /// </summary>
    bool GetWindowRect(nint hwnd, out int left, out int top, out int right, out int bottom);
}
