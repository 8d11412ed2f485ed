/*
 * Holds an editable copy of the config's folders, executables, hotkey and button settings for the
 * Setup window, raising PropertyChanged as each single-value setting changes. The constructor
 * copies the config's values in, the window binds to the properties and collections, and
 * ApplyToConfig writes them all back in one step, so the config is untouched until it is called.
 * Tables, key bindings, screenshot format and launch mode are neither read nor written.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using VpFrontend.Core.Models;

namespace VpFrontend.App.ViewModels;

/// <summary>
/// The Setup window's editable copy of the config; ApplyToConfig writes it back.
/// </summary>
public class SetupViewModel : INotifyPropertyChanged
{
    private ExecutableProfile? _defaultExecutable;
    private string _hotkeyKey;
    private string? _snapFolder;
    private string? _wheelFolder;
    private string? _button1Label;
    private string? _button2Label;
    private string? _button3Label;
    private string? _button4Label;
    private string? _button1Folder;
    private string? _button2Folder;
    private string? _button3Folder;
    private string? _button4Folder;

    public SetupViewModel(AppConfig config)
    {
        TableFolders = new ObservableCollection<string>(config.TableFolders);
        // Each profile is cloned, so edits to a profile's name or path in the window leave the
        // config's own profiles as they were until ApplyToConfig replaces the list.
        Executables = new ObservableCollection<ExecutableProfile>(config.Executables.Select(e =>
            new ExecutableProfile { Id = e.Id, Name = e.Name, ExePath = e.ExePath }));
        // The default is looked up among the clones, so it is the same instance the window's list
        // holds; an Id with no matching profile leaves it null.
        _defaultExecutable = Executables.FirstOrDefault(e => e.Id == config.DefaultExecutableId);
        _hotkeyKey = config.Hotkey;
        _snapFolder = config.SnapFolder;
        _wheelFolder = config.WheelFolder;
        _button1Label = config.Button1Label;
        _button2Label = config.Button2Label;
        _button3Label = config.Button3Label;
        _button4Label = config.Button4Label;
        _button1Folder = config.Button1Folder;
        _button2Folder = config.Button2Folder;
        _button3Folder = config.Button3Folder;
        _button4Folder = config.Button4Folder;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<string> TableFolders { get; }
    public ObservableCollection<ExecutableProfile> Executables { get; }

    public ExecutableProfile? DefaultExecutable { get => _defaultExecutable; set => Set(ref _defaultExecutable, value); }
    public string HotkeyKey { get => _hotkeyKey; set => Set(ref _hotkeyKey, value); }
    public string? SnapFolder { get => _snapFolder; set => Set(ref _snapFolder, value); }
    public string? WheelFolder { get => _wheelFolder; set => Set(ref _wheelFolder, value); }
    public string? Button1Label { get => _button1Label; set => Set(ref _button1Label, value); }
    public string? Button2Label { get => _button2Label; set => Set(ref _button2Label, value); }
    public string? Button3Label { get => _button3Label; set => Set(ref _button3Label, value); }
    public string? Button4Label { get => _button4Label; set => Set(ref _button4Label, value); }
    public string? Button1Folder { get => _button1Folder; set => Set(ref _button1Folder, value); }
    public string? Button2Folder { get => _button2Folder; set => Set(ref _button2Folder, value); }
    public string? Button3Folder { get => _button3Folder; set => Set(ref _button3Folder, value); }
    public string? Button4Folder { get => _button4Folder; set => Set(ref _button4Folder, value); }

    public void ApplyToConfig(AppConfig config)
    {
        // New lists are built from the collections, so later edits in the window do not reach the
        // config without another call.
        config.TableFolders = TableFolders.ToList();
        config.Executables = Executables.ToList();
        config.DefaultExecutableId = DefaultExecutable?.Id;
        // The hotkey is trimmed so spaces typed around it in the box are not stored.
        config.Hotkey = HotkeyKey.Trim();
        config.SnapFolder = SnapFolder;
        config.WheelFolder = WheelFolder;
        config.Button1Label = Button1Label;
        config.Button2Label = Button2Label;
        config.Button3Label = Button3Label;
        config.Button4Label = Button4Label;
        config.Button1Folder = Button1Folder;
        config.Button2Folder = Button2Folder;
        config.Button3Folder = Button3Folder;
        config.Button4Folder = Button4Folder;
    }

    /// <summary>
    /// Compares with object.Equals, so strings match by value while profiles, which do not override
    /// Equals, match only as the same instance; an unchanged value raises no PropertyChanged, and
    /// CallerMemberName supplies the calling property's name.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
