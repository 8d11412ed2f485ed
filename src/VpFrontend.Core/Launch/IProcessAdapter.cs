/*
 * Exposes the process members that shutdown code reads and calls: identity, exit state, main
 * window handle, close, wait and kill.
 */
using VpFrontend.Core.Win32;

namespace VpFrontend.Core.Launch;

public interface IProcessAdapter
{
    int Id { get; }
    bool HasExited { get; }
    IntPtr MainWindowHandle { get; }
    bool CloseMainWindow();
    bool WaitForExit(int milliseconds);
    void Kill();
    void Kill(bool entireProcessTree);
}
