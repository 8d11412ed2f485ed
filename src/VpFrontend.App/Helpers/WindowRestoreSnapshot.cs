using System.Windows;

namespace VpFrontend.App.Helpers;

/// <summary>
/// The frontend window's state before a launch, put back when play ends.
/// </summary>
public class WindowRestoreSnapshot
{
    public WindowRestoreSnapshot(Window window)
    {
        WindowState = window.WindowState;
    }

    public WindowState WindowState { get; }
}
