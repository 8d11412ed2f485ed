namespace VpFrontend.Core.Models;

/// <summary>
/// Everything the frontend keeps in its config file.
/// </summary>
public class AppConfig
{
    public List<string> TableFolders { get; set => field = value ?? []; } = [];
    public List<TableEntry> Tables { get; set => field = value ?? []; } = [];
    public List<ExecutableProfile> Executables { get; set => field = value ?? []; } = [];

    /// <summary>
    /// The Id of the profile that launches tables without an alternative launcher.
    /// </summary>
    public string? DefaultExecutableId { get; set; }

    /// <summary>
    /// The screenshot hotkey: a WPF key name with optional Ctrl+, Alt+ and Shift+ in front.
    /// </summary>
    public string Hotkey { get; set; } = "Ctrl+Shift+S";

    /// <summary>
    /// "png" or "jpg".
    /// </summary>
    public string? ScreenshotFormat { get; set; } = "png";

    /// <summary>
    /// "Fullscreen" shows the frontend fullscreen; any other value keeps it windowed.
    /// </summary>
    public string LaunchMode { get; set; } = "Windowed";

    public KeyBindingsConfig? KeyBindings { get; set; } = KeyBindingsConfig.CreateDefault();

    public string? Button1Label { get; set; }
    public string? Button2Label { get; set; }
    public string? Button3Label { get; set; }
    public string? Button4Label { get; set; }
    public string? Button1Folder { get; set; }
    public string? Button2Folder { get; set; }
    public string? Button3Folder { get; set; }
    public string? Button4Folder { get; set; }
    public string? SnapFolder { get; set; }
    public string? WheelFolder { get; set; }
}
