using System.Diagnostics;

namespace VpFrontend.Core.Launch;

/// <summary>
/// The <see cref="IProcessAdapter"/> over a real process.
/// </summary>
public class ProcessAdapter : IProcessAdapter
{
    private readonly Process _process;

    public ProcessAdapter(Process process)
    {
        _process = process ?? throw new ArgumentNullException(nameof(process));
    }

    public int Id => _process.Id;
    public bool HasExited => _process.HasExited;
    public IntPtr MainWindowHandle => _process.MainWindowHandle;
    public bool CloseMainWindow() => _process.CloseMainWindow();
    public bool WaitForExit(int milliseconds) => _process.WaitForExit(milliseconds);
    public void Kill() => _process.Kill();
    public void Kill(bool entireProcessTree) => _process.Kill(entireProcessTree);

    /// <summary>
    /// The wrapped process, for VpExitProcedure, which works on a Process.
    /// </summary>
    public Process GetUnderlyingProcess() => _process;
}
