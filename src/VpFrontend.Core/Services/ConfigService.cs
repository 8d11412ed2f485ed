using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Loads and saves the AppConfig as JSON, by default in VpFrontend/config.json under the user's
/// application-data folder.
/// </summary>
public class ConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly string _configPath;

    public ConfigService(string? configPath = null)
    {
        _configPath = configPath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VpFrontend", "config.json");
    }

    /// <summary>
    /// The saved config, or a new default one when the file is missing or cannot be read.
    /// </summary>
    public AppConfig Load()
    {
        if (!File.Exists(_configPath))
        {
            LogService.Log($"No config at {_configPath}, using defaults");
            return new AppConfig();
        }

        try
        {
            return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(_configPath), JsonOptions) ?? new AppConfig();
        }
        catch (Exception ex)
        {
            LogService.LogError($"Could not read config {_configPath}, using defaults", ex);
            return new AppConfig();
        }
    }

    public void Save(AppConfig config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_configPath))!);
        File.WriteAllText(_configPath, JsonSerializer.Serialize(config, JsonOptions));
    }
}
