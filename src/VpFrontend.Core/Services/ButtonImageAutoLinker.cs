using System.IO;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Links each table's button media from the button folders by the table's name.
/// </summary>
public class ButtonImageAutoLinker
{
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
    private static readonly string[] VideoExtensions = { ".mp4", ".webm", ".avi", ".mkv" };

    /// <summary>
    /// For each table whose Button1-3 image or Button4 video is unset or missing on disk, links the
    /// file in that button's folder named as the table. Paths that exist are kept, folders that are
    /// unset or missing are skipped. Returns whether anything was linked.
    /// </summary>
    public bool AutoLinkButtonImages(IEnumerable<TableEntry> tables, string? button1Folder, string? button2Folder, string? button3Folder, string? button4Folder)
    {
        var linked = false;
        foreach (var table in tables)
        {
            table.Button1ImagePath = Link(table, table.Button1ImagePath, button1Folder, ImageExtensions, ref linked);
            table.Button2ImagePath = Link(table, table.Button2ImagePath, button2Folder, ImageExtensions, ref linked);
            table.Button3ImagePath = Link(table, table.Button3ImagePath, button3Folder, ImageExtensions, ref linked);
            table.Button4VideoPath = Link(table, table.Button4VideoPath, button4Folder, VideoExtensions, ref linked);
        }

        return linked;
    }

    private static string? Link(TableEntry table, string? current, string? folder, string[] extensions, ref bool linked)
    {
        if ((!string.IsNullOrWhiteSpace(current) && File.Exists(current))
            || string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return current;

        var match = extensions.Select(ext => Path.Combine(folder, table.DisplayName + ext)).FirstOrDefault(File.Exists);
        if (match == null)
            return current;

        linked = true;
        return match;
    }
}
