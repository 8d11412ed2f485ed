using System.IO;

namespace VpFrontend.Core.Services;

/// <summary>
/// Finds a table's screenshot, which the screenshot hotkey saves beside the table file under the
/// table's name.
/// </summary>
public class TableImageResolver
{
    private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg" };

    public string? ResolveImagePath(string tablePath)
    {
        var folder = Path.GetDirectoryName(tablePath);
        if (string.IsNullOrWhiteSpace(folder))
            return null;

        var name = Path.GetFileNameWithoutExtension(tablePath);
        return Extensions.Select(ext => Path.Combine(folder, name + ext)).FirstOrDefault(File.Exists);
    }
}
