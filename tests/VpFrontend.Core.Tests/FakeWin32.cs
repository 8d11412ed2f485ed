/*
 * Simulates Windows for the window-handling code. The windows of each process come from a settable
 * function, and titles, classes, hidden state and sizes come from dictionaries. Every message or
 * move is appended to Calls as text, so tests can assert the exact order. Counting window queries
 * lets a test wait until a background watcher has polled.
 */
using System.Collections.Concurrent;
using VpFrontend.Core.Win32;

namespace VpFrontend.Core.Tests;

/// <summary>
/// Stands in for Windows: serves scripted windows and records the messages and moves sent to them.
/// </summary>
internal sealed class FakeWin32 : IWin32
{
    private int _windowQueries;

    public Func<int, IReadOnlyList<nint>> Windows { get; set; } = _ => Array.Empty<nint>();
    public Dictionary<nint, string> Classes { get; } = new();
    public Dictionary<nint, string> Titles { get; } = new();
    public HashSet<nint> Hidden { get; } = new();
    public Dictionary<nint, (int Width, int Height)> Sizes { get; } = new();
    /// <summary>
    /// The queue and the Interlocked counter let a watcher on another thread record calls while the
    /// test thread reads them.
    /// </summary>
    public ConcurrentQueue<string> Calls { get; } = new();
    public int WindowQueries => Volatile.Read(ref _windowQueries);

    public IReadOnlyList<nint> GetTopLevelWindowsForPid(int pid)
    {
        Interlocked.Increment(ref _windowQueries);
        return Windows(pid);
    }

    public string GetWindowText(nint hwnd) => Titles.GetValueOrDefault(hwnd, string.Empty);
    public bool IsWindowVisible(nint hwnd) => !Hidden.Contains(hwnd);
    /// <summary>
    /// Unknown handles get the class Window, which is not the dialog class, so only handles given a
    /// class explicitly count as dialogs.
    /// </summary>
    public string GetClassName(nint hwnd) => Classes.GetValueOrDefault(hwnd, "Window");
    public nint GetWindow(nint hwnd, uint uCmd) => 0;

    public nint SendClose(nint hwnd) => Record($"WM_CLOSE {hwnd}");
    public nint SendSysCommandClose(nint hwnd) => Record($"SC_CLOSE {hwnd}");
    public bool SetForegroundWindow(nint hwnd) => Record($"Foreground {hwnd}") == 0;
    public bool ShowWindow(nint hwnd, int nCmdShow) => Record($"Show {hwnd} {nCmdShow}") == 0;

    public bool SetWindowPos(nint hwnd, nint hwndInsertAfter, int x, int y, int cx, int cy, uint uFlags) =>
        Record($"Pos {hwnd} after {hwndInsertAfter}") == 0;

    public bool GetWindowRect(nint hwnd, out int left, out int top, out int right, out int bottom)
    {
        var found = Sizes.TryGetValue(hwnd, out var size);
        (left, top, right, bottom) = (0, 0, size.Width, size.Height);
        return found;
    }

    private nint Record(string call)
    {
        Calls.Enqueue(call);
        // Returning 0 makes each bool member report success through its comparison with 0.
        return 0;
    }
}
