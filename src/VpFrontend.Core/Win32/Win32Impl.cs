/*
 * Wraps user32 calls behind IWin32 so the window logic can run against a fake in tests. Window
 * enumeration collects every top-level window whose owning process id matches, and the text
 * queries size a StringBuilder buffer before the native call fills it. The other members pass
 * their arguments and results straight through, except that GetWindowRect unpacks the native RECT
 * into four out values.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace VpFrontend.Core.Win32;

/// <summary>
/// <see cref="IWin32"/> over user32. Only works on Windows; tests use a substitute.
/// </summary>
public class Win32Impl : IWin32
{
    /// <summary>
    /// WM_CLOSE asks a window to close itself, while WM_SYSCOMMAND with SC_CLOSE is the Close
    /// command of the window menu. SendClose and SendSysCommandClose send these two separate
    /// requests.
    /// </summary>
    private const uint WM_CLOSE = 0x0010;
    private const uint WM_SYSCOMMAND = 0x0112;
    private const int SC_CLOSE = 0xF060;

    /// <summary>
    /// EnumWindows invokes this callback once per top-level window, and returning false stops the
    /// enumeration.
    /// </summary>
    private delegate bool EnumWindowsProc(nint hwnd, nint lParam);

    /// <summary>
    /// Sequential layout keeps the four ints in the order of the native RECT, so GetWindowRect can
    /// fill the struct directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint hwnd, out uint processId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextLengthW")]
    private static extern int NativeGetWindowTextLength(nint hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
    private static extern int NativeGetWindowText(nint hwnd, StringBuilder text, int maxCount);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetClassNameW")]
    private static extern int NativeGetClassName(nint hwnd, StringBuilder className, int maxCount);

    [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
    private static extern bool NativeIsWindowVisible(nint hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
    private static extern nint SendMessage(nint hwnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindow")]
    private static extern nint NativeGetWindow(nint hwnd, uint uCmd);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool NativeSetForegroundWindow(nint hwnd);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool NativeShowWindow(nint hwnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool NativeSetWindowPos(nint hwnd, nint hwndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    private static extern bool NativeGetWindowRect(nint hwnd, out RECT rect);

    public IReadOnlyList<nint> GetTopLevelWindowsForPid(int pid)
    {
        var windows = new List<nint>();
        // The callback returns true for every window, so enumeration never stops early and the
        // list holds all matches in the order Windows reports them.
        EnumWindows((hwnd, _) =>
        {
            GetWindowThreadProcessId(hwnd, out var windowPid);
            // Only the process id is compared; the thread id that the call returns is ignored.
            if (windowPid == (uint)pid)
                windows.Add(hwnd);
            return true;
        }, 0);
        return windows;
    }

    public string GetWindowText(nint hwnd)
    {
        // The reported length excludes the terminating null, so one extra char is reserved. A
        // window with no title gives capacity 1 and an empty string.
        var text = new StringBuilder(NativeGetWindowTextLength(hwnd) + 1);
        NativeGetWindowText(hwnd, text, text.Capacity);
        return text.ToString();
    }

    public bool IsWindowVisible(nint hwnd) => NativeIsWindowVisible(hwnd);

    public nint SendClose(nint hwnd) => SendMessage(hwnd, WM_CLOSE, 0, 0);

    public nint SendSysCommandClose(nint hwnd) => SendMessage(hwnd, WM_SYSCOMMAND, SC_CLOSE, 0);

    public string GetClassName(nint hwnd)
    {
        // Window class names are at most 256 characters, so a fixed buffer of that size is enough.
        var className = new StringBuilder(256);
        NativeGetClassName(hwnd, className, className.Capacity);
        return className.ToString();
    }

    public nint GetWindow(nint hwnd, uint uCmd) => NativeGetWindow(hwnd, uCmd);

    public bool SetForegroundWindow(nint hwnd) => NativeSetForegroundWindow(hwnd);

    public bool ShowWindow(nint hwnd, int nCmdShow) => NativeShowWindow(hwnd, nCmdShow);

    public bool SetWindowPos(nint hwnd, nint hwndInsertAfter, int x, int y, int cx, int cy, uint uFlags) =>
        NativeSetWindowPos(hwnd, hwndInsertAfter, x, y, cx, cy, uFlags);

    public bool GetWindowRect(nint hwnd, out int left, out int top, out int right, out int bottom)
    {
        // The four values are copied from rect whether or not the call succeeded, so callers must
        // check the returned flag before using them.
        var ok = NativeGetWindowRect(hwnd, out var rect);
        (left, top, right, bottom) = (rect.Left, rect.Top, rect.Right, rect.Bottom);
        return ok;
    }
}
