using System.IO;
using System.Text.Json.Serialization;

namespace VpFrontend.Core.Models;

/// <summary>
/// One table file with its per-table settings and play statistics.
/// </summary>
public class TableEntry
{
    public string TablePath { get; set; } = string.Empty;

    [JsonIgnore]
    public string DisplayName => Path.GetFileNameWithoutExtension(TablePath);

    public string? SnapImagePath { get; set; }
    public string? WheelImagePath { get; set; }
    public string? Button1ImagePath { get; set; }
    public string? Button2ImagePath { get; set; }
    public string? Button3ImagePath { get; set; }
    public string? Button4VideoPath { get; set; }

    /// <summary>
    /// An executable for this table alone, used in place of the default one.
    /// </summary>
    public string? AlternativeLauncher { get; set; }

    public bool IsFavorite { get; set; }
    public int PlayCount { get; set; }
    public DateTime? LastPlayedUtc { get; set; }
    public int? Year { get; set; }
    public string? Manufacturer { get; set; }
    public string? Theme { get; set; }
}
