using System.Diagnostics;
using VpFrontend.Core.Launch;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Launches a table with its resolved executable and counts the play.
/// </summary>
public class TableLauncher
{
    private readonly ExeResolver _exeResolver;
    private readonly ConfigService _configService;

    public TableLauncher(ExeResolver exeResolver, ConfigService configService)
    {
        _exeResolver = exeResolver;
        _configService = configService;
    }

    public Process? LastLaunchedProcess { get; private set; }
    public string? LastLaunchedTablePath { get; private set; }

    /// <summary>
    /// Starts the table; launch errors are thrown to the caller. On success the play is counted in
    /// the entry and the config is saved.
    /// </summary>
    public Process LaunchTable(TableEntry table, AppConfig config)
    {
        var exePath = _exeResolver.ResolveExecutable(table, config)
            ?? throw new InvalidOperationException("No executable is configured.");

        var process = VpLauncher.LaunchTable(exePath, table.TablePath);
        LastLaunchedProcess = process;
        LastLaunchedTablePath = table.TablePath;
        LogService.Log($"Launched {table.TablePath} with {exePath} (PID: {process.Id})");

        table.PlayCount++;
        table.LastPlayedUtc = DateTime.UtcNow;
        try
        {
            _configService.Save(config);
        }
        catch (Exception ex)
        {
            // The table is running; a statistics file that cannot be written must not hide that.
            LogService.LogError("Could not save play statistics", ex);
        }

        return process;
    }
}
