using System.IO;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Picks the executable that launches a table.
/// </summary>
public class ExeResolver
{
    /// <summary>
    /// The table's alternative launcher when set, else the default profile's executable, else the
    /// first profile's, else null.
    /// </summary>
    public string? ResolveExecutable(TableEntry table, AppConfig config)
    {
        if (!string.IsNullOrWhiteSpace(table.AlternativeLauncher))
            return table.AlternativeLauncher;

        var profile = config.Executables.FirstOrDefault(e => e.Id == config.DefaultExecutableId)
            ?? config.Executables.FirstOrDefault();
        return profile?.ExePath;
    }

    public bool ValidateExecutable(string? exePath)
    {
        return !string.IsNullOrWhiteSpace(exePath) && File.Exists(exePath);
    }
}
