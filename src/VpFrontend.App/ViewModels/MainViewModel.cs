/*
 * Backs a table-browsing window. It loads the config, rescans the table folders, auto-links button
 * images, saves the result and exposes the tables to WPF through an ObservableCollection wrapped
 * in its default collection view, which filters by favorite. SelectedTable is the hub: setting it
 * raises change notices for every derived display property and recomputes the screenshot, marquee,
 * snap and wheel image paths. Navigation and the favorites filter both work on the filtered view,
 * moving the selection and raising ScrollIntoViewRequested so the view can scroll. Launching
 * resolves and validates the executable before handing the table to TableLauncher, and reports
 * problems in message boxes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using VpFrontend.Core.Models;
using VpFrontend.Core.Services;

namespace VpFrontend.App.ViewModels;

public class MainViewModel : INotifyPropertyChanged
{
    private readonly ConfigService _configService;
    private readonly TableScanner _tableScanner;
    private readonly ExeResolver _exeResolver;
    private readonly TableLauncher _tableLauncher;
    private readonly TableImageResolver _imageResolver;
    private readonly ButtonImageAutoLinker _buttonImageAutoLinker;
    /// <summary>
    /// Replaced on every LoadTables call; the label properties and executable resolution always
    /// read the current copy.
    /// </summary>
    private AppConfig _config;
    private TableEntry? _selectedTable;
    private string _statusMessage = string.Empty;
    private string? _screenshotPath;
    private string? _marqueePath;
    private string? _snapImagePath;
    private string? _wheelImagePath;
    private bool _showFavoritesOnly;
    private ICollectionView? _filteredTablesView;
    private Models.ActiveMediaMode _activeMode;

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raised by NavigateUp and NavigateDown after the selection moves, carrying the newly selected
    /// table.
    /// </summary>
    public event EventHandler<TableEntry>? ScrollIntoViewRequested;

    public MainViewModel()
    {
        _configService = new ConfigService(null);
        _tableScanner = new TableScanner();
        _exeResolver = new ExeResolver();
        _tableLauncher = new TableLauncher(_exeResolver, _configService);
        _imageResolver = new TableImageResolver();
        _buttonImageAutoLinker = new ButtonImageAutoLinker();
        // If the reload at the start of LoadTables throws, this copy stays in use for labels and
        // launching.
        _config = _configService.Load();


        Tables = new ObservableCollection<TableEntry>();
        // Runs before the filtered view exists, so the fallback selection inside LoadTables comes
        // from Tables.FirstOrDefault.
        LoadTables();

        // Create filtered view
        _filteredTablesView = CollectionViewSource.GetDefaultView(Tables);
        // The filter is attached after loading; since _showFavoritesOnly starts false, the
        // selection made during loading is still visible.
        _filteredTablesView.Filter = FilterTable;

        // Initialize snap and wheel image paths
        UpdateSnapImagePath();
        // When no tables were loaded, the SelectedTable setter never ran, so these calls are what
        // set the default pack images.
        UpdateWheelImagePath();
    }

    public ObservableCollection<TableEntry> Tables { get; }
    /// <summary>
    /// Non-null once the constructor has finished.
    /// </summary>
    public ICollectionView FilteredTables => _filteredTablesView!;
    public bool HasTables => Tables.Count > 0;

    public bool ShowFavoritesOnly
    {
        get => _showFavoritesOnly;
        set
        {
            if (_showFavoritesOnly != value)
            {
                _showFavoritesOnly = value;
                OnPropertyChanged(nameof(ShowFavoritesOnly));
                // Re-evaluating the view can hide the current selection, which RefreshFilter then
                // replaces.
                RefreshFilter();
            }
        }
    }

    /// <summary>
    /// With favorites-only off every item passes; otherwise only TableEntry items with IsFavorite
    /// set do.
    /// </summary>
    private bool FilterTable(object obj)
    {
        if (!_showFavoritesOnly)
            return true;

        return obj is TableEntry table && table.IsFavorite;
    }

    public void RefreshFilter()
    {
        _filteredTablesView?.Refresh();
        // If no table is selected or the selected table is filtered out, select first visible
        if (SelectedTable == null || !FilterTable(SelectedTable))
        {
            // When nothing is visible this sets null, which clears the screenshot and marquee and
            // falls back to the default snap and wheel images.
            SelectedTable = _filteredTablesView?.Cast<TableEntry>().FirstOrDefault();
        }
    }

    public Models.ActiveMediaMode ActiveMode
    {
        get => _activeMode;
        set
        {
            if (_activeMode != value)
            {
                _activeMode = value;
                OnPropertyChanged(nameof(ActiveMode));
            }
        }
    }

    public TableEntry? SelectedTable
    {
        get => _selectedTable;
        set
        {
            // Assigning the entry already selected raises no notices and does no image lookups.
            if (_selectedTable != value)
            {
                _selectedTable = value;
                OnPropertyChanged(nameof(SelectedTable));
                OnPropertyChanged(nameof(SelectedTableDetails));
                OnPropertyChanged(nameof(SelectedExecutableName));
                OnPropertyChanged(nameof(SelectedTableYear));
                OnPropertyChanged(nameof(SelectedTableManufacturer));
                OnPropertyChanged(nameof(SelectedTableTheme));
                OnPropertyChanged(nameof(Button1Label));
                OnPropertyChanged(nameof(Button2Label));
                OnPropertyChanged(nameof(Button3Label));
                OnPropertyChanged(nameof(Button4Label));
                // Each image setter raises its own notice only when the resolved path actually
                // differs.
                UpdateScreenshotPath();
                UpdateMarqueePath();
                UpdateSnapImagePath();
                UpdateWheelImagePath();
            }
        }
    }

    public string? ScreenshotPath
    {
        get => _screenshotPath;
        private set
        {
            if (_screenshotPath != value)
            {
                _screenshotPath = value;
                OnPropertyChanged(nameof(ScreenshotPath));
            }
        }
    }

    public string? MarqueePath
    {
        get => _marqueePath;
        private set
        {
            if (_marqueePath != value)
            {
                _marqueePath = value;
                OnPropertyChanged(nameof(MarqueePath));
            }
        }
    }

    public string? SnapImagePath
    {
        get => _snapImagePath;
        private set
        {
            if (_snapImagePath != value)
            {
                _snapImagePath = value;
                OnPropertyChanged(nameof(SnapImagePath));
            }
        }
    }

    public string? WheelImagePath
    {
        get => _wheelImagePath;
        private set
        {
            if (_wheelImagePath != value)
            {
                _wheelImagePath = value;
                OnPropertyChanged(nameof(WheelImagePath));
            }
        }
    }

    /// <summary>
    /// Blank labels and labels longer than 8 characters fall back: "NUDGE" is shown as is, while an
    /// 11-character label shows "BUTTON 1".
    /// </summary>
    public string Button1Label =>
        string.IsNullOrWhiteSpace(_config.Button1Label) || _config.Button1Label.Length > 8
            ? "BUTTON 1"
            : _config.Button1Label;

    public string Button2Label =>
        string.IsNullOrWhiteSpace(_config.Button2Label) || _config.Button2Label.Length > 8
            ? "BUTTON 2"
            : _config.Button2Label;


    public string Button3Label =>
        string.IsNullOrWhiteSpace(_config.Button3Label) || _config.Button3Label.Length > 8
            ? "BUTTON 3"
            : _config.Button3Label;

    /// <summary>
    /// Unlike the other three, this label's fallback is "VIDEO".
    /// </summary>
    public string Button4Label =>
        string.IsNullOrWhiteSpace(_config.Button4Label) || _config.Button4Label.Length > 8
            ? "VIDEO"
            : _config.Button4Label;

    /// <summary>
    /// Shows "—" both when nothing is selected and when the year is null.
    /// </summary>
    public string SelectedTableYear =>
        SelectedTable?.Year?.ToString() ?? "—";

    public string SelectedTableManufacturer =>
        !string.IsNullOrWhiteSpace(SelectedTable?.Manufacturer)
            ? SelectedTable.Manufacturer
            : "—";

    public string SelectedTableTheme =>
        !string.IsNullOrWhiteSpace(SelectedTable?.Theme)
            ? SelectedTable.Theme
            : "—";

    /// <summary>
    /// For a table played twice this gives "Path: …", a line break, then "Played: 2 time(s)", plus
    /// a last-played line only when a timestamp exists.
    /// </summary>
    public string SelectedTableDetails
    {
        get
        {
            if (SelectedTable == null)
                return "No table selected";

            var details = $"Path: {SelectedTable.TablePath}\n";
            details += $"Played: {SelectedTable.PlayCount} time(s)";
            if (SelectedTable.LastPlayedUtc.HasValue)
            {
                // The stored UTC time is converted to local time and formatted with the general
                // short date/time pattern.
                details += $"\nLast played: {SelectedTable.LastPlayedUtc.Value.ToLocalTime():g}";
            }

            return details;
        }
    }

    /// <summary>
    /// Resolves the executable anew on every read, so it follows config reloads.
    /// </summary>
    public string SelectedExecutableName
    {
        get
        {
            if (SelectedTable == null)
                return string.Empty;

            var exePath = _exeResolver.ResolveExecutable(SelectedTable, _config);
            if (string.IsNullOrWhiteSpace(exePath))
            {
                return "No executable configured";
            }

            // Matches profiles by exact, case-sensitive path; a path differing only in case falls
            // through to the bare file name.
            var profile = _config.Executables.FirstOrDefault(e => e.ExePath == exePath);
            if (profile != null)
            {
                return $"Executable: {profile.Name}";
            }

            return $"Executable: {Path.GetFileName(exePath)}";
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            if (_statusMessage != value)
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }
    }

    public void LoadTables()
    {
        try
        {
            // Reload config from disk to get latest button labels
            _config = _configService.Load();

            // Notify UI that button labels might have changed
            OnPropertyChanged(nameof(Button1Label));
            OnPropertyChanged(nameof(Button2Label));
            OnPropertyChanged(nameof(Button3Label));
            OnPropertyChanged(nameof(Button4Label));

            // The previously saved table list is passed along with the folders to scan.
            var tables = _tableScanner.ScanFolders(_config.TableFolders, _config.Tables);

            // Auto-link button images from the configured button folders
            var imagesLoaded = _buttonImageAutoLinker.AutoLinkButtonImages(
                tables,
                _config.Button1Folder,
                _config.Button2Folder,
                _config.Button3Folder,
                _config.Button4Folder);

            // The scan is saved before the UI collection is touched, so if scanning or saving
            // throws, Tables keeps the previous list and only the status shows the error.
            _config.Tables = tables;
            _configService.Save(_config);

            // Captured before Clear so the old selection can be found among the new entries by
            // path, case-insensitively, rather than by reference.
            var selectedPath = SelectedTable?.TablePath;
            // Clear raises a reset and each Add raises its own notice on the bound view.
            Tables.Clear();
            foreach (var table in tables)
            {
                Tables.Add(table);
            }

            OnPropertyChanged(nameof(HasTables));

            // An existing selection moves to the reloaded entry of the same table file; when that
            // table is gone, the first table is selected below.
            if (selectedPath != null)
            {
                SelectedTable = Tables.FirstOrDefault(t => string.Equals(t.TablePath, selectedPath, StringComparison.OrdinalIgnoreCase));
            }

            if (Tables.Count > 0 && SelectedTable == null)
            {
                // The filtered view is tried first so a favorites-only view selects a visible
                // table; Tables is the fallback while the view does not yet exist.
                SelectedTable = _filteredTablesView?.Cast<TableEntry>().FirstOrDefault() ?? Tables.FirstOrDefault();
            }

            var imagesMessage = imagesLoaded ? " (auto-linked images)" : "";
            StatusMessage = $"Loaded {Tables.Count} table(s){imagesMessage}";
        }
        catch (Exception ex)
        {
            // The message text of any exception is shown; the selection is left as it was.
            StatusMessage = $"Error loading tables: {ex.Message}";
        }
    }

    /// <summary>
    /// Same checks and launch, with the returned process discarded.
    /// </summary>
    public void PlaySelectedTable()
    {
        PlaySelectedTableAndGetProcess();
    }

    /// <summary>
    /// Returns null on every failure path after telling the user why; checks run in order:
    /// selection, configured executable, executable exists, then launch.
    /// </summary>
    public System.Diagnostics.Process? PlaySelectedTableAndGetProcess()
    {
        if (SelectedTable == null)
        {
            MessageBox.Show(
                "Please select a table first.",
                "No Table Selected",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return null;
        }

        try
        {
            var exePath = _exeResolver.ResolveExecutable(SelectedTable, _config);

            if (string.IsNullOrWhiteSpace(exePath))
            {
                MessageBox.Show(
                    "No executable is configured for this table. Please configure an executable in Setup.",
                    "No Executable",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return null;
            }

            if (!_exeResolver.ValidateExecutable(exePath))
            {
                MessageBox.Show(
                    $"The configured executable does not exist:\n{exePath}\n\nPlease update the configuration in Setup.",
                    "Executable Not Found",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }

            // A null process is passed back as is, and then no status is set.
            var process = _tableLauncher.LaunchTable(SelectedTable, _config);

            if (process != null)
            {
                StatusMessage = $"Launched: {SelectedTable.DisplayName}";
                // Notified so the bound details text is read again after the launch.
                OnPropertyChanged(nameof(SelectedTableDetails));
            }

            return process;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Error launching table:\n{ex.Message}",
                "Launch Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return null;
        }
    }

    public TableLauncher GetTableLauncher()
    {
        return _tableLauncher;
    }

    /// <summary>
    /// Moves one step up within the filtered order; from index 0 of 3 it wraps to index 2. If the
    /// selection is hidden by the filter, IndexOf gives -1 and nothing moves.
    /// </summary>
    public void NavigateUp()
    {
        if (_filteredTablesView == null || SelectedTable == null)
            return;

        var filteredList = _filteredTablesView.Cast<TableEntry>().ToList();
        if (filteredList.Count == 0)
            return;

        // With a single visible item the wrap selects the same entry, so the setter does nothing
        // but the scroll request is still raised.
        var currentIndex = filteredList.IndexOf(SelectedTable);
        if (currentIndex > 0)
        {
            SelectedTable = filteredList[currentIndex - 1];
            ScrollIntoViewRequested?.Invoke(this, SelectedTable);
        }
        else if (currentIndex == 0)
        {
            // Wrap to last
            SelectedTable = filteredList[filteredList.Count - 1];
            ScrollIntoViewRequested?.Invoke(this, SelectedTable);
        }
    }

    /// <summary>
    /// Moves one step down within the filtered order; from index 2 of 3 it wraps to index 0.
    /// </summary>
    public void NavigateDown()
    {
        if (_filteredTablesView == null || SelectedTable == null)
            return;

        var filteredList = _filteredTablesView.Cast<TableEntry>().ToList();
        if (filteredList.Count == 0)
            return;

        // A hidden selection gives -1, which is below Count - 1, so moving down selects the first
        // visible table, whereas moving up does nothing.
        var currentIndex = filteredList.IndexOf(SelectedTable);
        if (currentIndex < filteredList.Count - 1)
        {
            SelectedTable = filteredList[currentIndex + 1];
            ScrollIntoViewRequested?.Invoke(this, SelectedTable);
        }
        else if (currentIndex == filteredList.Count - 1)
        {
            // Wrap to first
            SelectedTable = filteredList[0];
            ScrollIntoViewRequested?.Invoke(this, SelectedTable);
        }
    }

    /// <summary>
    /// Public method to refresh the screenshot path
    /// </summary>
    public void RefreshScreenshotPath()
    {
        // Lets callers re-run the lookup for the current selection without changing it.
        UpdateScreenshotPath();
    }

    private void UpdateScreenshotPath()
    {
        if (SelectedTable == null)
        {
            ScreenshotPath = null;
            return;
        }

        try
        {
            // IO, access and argument exceptions from the resolver clear the path; other exception
            // types reach whoever set SelectedTable.
            ScreenshotPath = _imageResolver.ResolveImagePath(SelectedTable.TablePath);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            ScreenshotPath = null;
        }
    }

    private void UpdateMarqueePath()
    {
        if (SelectedTable == null)
        {
            MarqueePath = null;
            return;
        }

        try
        {
            // For "Tables/Attack.vpx" the candidates are Attack_logo.png, Attack-logo.png,
            // Attack_marquee.png and Attack-marquee.png in "Tables", and the first that exists
            // wins.
            var tableDir = Path.GetDirectoryName(SelectedTable.TablePath);
            var tableName = Path.GetFileNameWithoutExtension(SelectedTable.TablePath);

            // A path with no directory part skips the search and leaves the marquee null.
            if (!string.IsNullOrWhiteSpace(tableDir))
            {
                var possibleNames = new[]
                {
                    $"{tableName}_logo.png",
                    $"{tableName}-logo.png",
                    $"{tableName}_marquee.png",
                    $"{tableName}-marquee.png"
                };

                foreach (var name in possibleNames)
                {
                    var marqueePath = Path.Combine(tableDir, name);
                    if (File.Exists(marqueePath))
                    {
                        MarqueePath = marqueePath;
                        return;
                    }
                }
            }

            MarqueePath = null;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            MarqueePath = null;
        }
    }

    private void UpdateSnapImagePath()
    {
        try
        {
            // Unlike the screenshot and marquee, this path is never null: a missing or blank file
            // falls back to an image packed in the application resources.
            if (SelectedTable == null || string.IsNullOrWhiteSpace(SelectedTable.SnapImagePath) || !File.Exists(SelectedTable.SnapImagePath))
            {
                SnapImagePath = "pack://application:,,,/default/splash.png";
            }
            else
            {
                SnapImagePath = SelectedTable.SnapImagePath;
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            SnapImagePath = "pack://application:,,,/default/splash.png";
        }
    }

    private void UpdateWheelImagePath()
    {
        try
        {
            // Same fallback rule as the snap image, using the packed default wheel image.
            if (SelectedTable == null || string.IsNullOrWhiteSpace(SelectedTable.WheelImagePath) || !File.Exists(SelectedTable.WheelImagePath))
            {
                WheelImagePath = "pack://application:,,,/default/wheel.png";
            }
            else
            {
                WheelImagePath = SelectedTable.WheelImagePath;
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            WheelImagePath = "pack://application:,,,/default/wheel.png";
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name when none is passed; this class always
    /// passes one explicitly.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
