using System.IO;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Lists the table files of the configured folders.
/// </summary>
public class TableScanner
{
    private static readonly EnumerationOptions TableFileSearch = new()
    {
        RecurseSubdirectories = true,
        MatchCasing = MatchCasing.CaseInsensitive,
        IgnoreInaccessible = true
    };

    /// <summary>
    /// The .vpx files of the folders that exist, subfolders included, each once and sorted by name.
    /// A file that already has an entry in existingTables keeps that entry, with its settings and
    /// statistics; files that are gone drop out.
    /// </summary>
    public List<TableEntry> ScanFolders(IEnumerable<string> folders, IEnumerable<TableEntry> existingTables)
    {
        var existing = new Dictionary<string, TableEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var table in existingTables)
            existing.TryAdd(table.TablePath, table);

        var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var folder in folders.Where(f => !string.IsNullOrWhiteSpace(f) && Directory.Exists(f)))
        {
            foreach (var file in Directory.EnumerateFiles(folder, "*.vpx", TableFileSearch))
                files.Add(Path.GetFullPath(file));
        }

        return files
            .Select(file => existing.TryGetValue(file, out var table) ? table : new TableEntry { TablePath = file })
            .OrderBy(table => Path.GetFileName(table.TablePath), StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
