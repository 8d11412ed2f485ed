namespace VpFrontend.Core.Win32;

/// <summary>
/// Finds the simulator's player and editor windows among the top-level windows of its process.
/// </summary>
public class Win32WindowFinder
{
    /// <summary>
    /// The player window is told apart by its title; every other visible window of the process
    /// that is not a dialog belongs to the editor.
    /// </summary>
    private const string PlayerWindowTitle = "Visual Pinball Player";
    private const string DialogClassName = "#32770";

    private readonly IWin32 _win32;

    public Win32WindowFinder(IWin32 win32)
    {
        _win32 = win32 ?? throw new ArgumentNullException(nameof(win32));
    }

    public static Win32WindowFinder Create()
    {
        return new Win32WindowFinder(new Win32Impl());
    }

    public nint? FindVpPlayerWindow(int pid)
    {
        return FindWindow(pid, hwnd => IsPlayerWindow(hwnd));
    }

    public nint? FindVpEditorWindow(int pid)
    {
        return FindWindow(pid, hwnd => !IsPlayerWindow(hwnd) && _win32.GetClassName(hwnd) != DialogClassName);
    }

    public void SendCloseToWindow(nint hwnd)
    {
        _win32.SendClose(hwnd);
    }

    private bool IsPlayerWindow(nint hwnd)
    {
        return _win32.GetWindowText(hwnd).StartsWith(PlayerWindowTitle, StringComparison.OrdinalIgnoreCase);
    }

    private nint? FindWindow(int pid, Func<nint, bool> match)
    {
        foreach (var hwnd in _win32.GetTopLevelWindowsForPid(pid))
        {
            if (_win32.IsWindowVisible(hwnd) && match(hwnd))
                return hwnd;
        }

        return null;
    }
}
