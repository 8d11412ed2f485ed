/*
 * Code-behind for a modal window that edits one table's media paths, launcher and favorite flag
 * through a TableSettingsViewModel held as DataContext. The constructor copies the table entry
 * into the view model and fills in the statistics text, button labels and folder hints from the
 * app configuration. Browse handlers open a file picker, check the chosen file against the folder
 * configured for that slot, and store accepted paths in the view model, while clear handlers set
 * the slot to null. Nothing reaches the table entry until Save calls ApplyToTableEntry, so Cancel
 * or closing the window leaves the entry as it was.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VpFrontend.Core.Models;

namespace VpFrontend.App
{
    /// <summary>
    /// Dialog for configuring per-table settings.
    /// </summary>
    public partial class TableSettingsDialog : Window
    {
        /// <summary>
        /// The caller's entry: read at construction and for the statistics text, and written to
        /// only when Save is pressed.
        /// </summary>
        private readonly TableEntry _tableEntry;
        /// <summary>
        /// Source of the configured media folders and button labels; this class only reads it and
        /// never changes it.
        /// </summary>
        private readonly AppConfig _config;

        public TableSettingsDialog(TableEntry tableEntry, AppConfig config)
        {
            // Must run first, because it creates the named elements such as PlayStatsTextBlock and
            // the folder hint blocks that the two update calls below write to.
            InitializeComponent();
            
            _tableEntry = tableEntry;
            _config = config;
            
            // The view model holds copies of the entry's values, so edits made in the window stay
            // off the entry until SaveButton_Click applies them.
            DataContext = new TableSettingsViewModel(tableEntry);
            
            UpdateFolderHints();
            UpdatePlayStatistics();
        }

        /// <summary>
        /// Chooses one of three texts: with a last-play time, the time and the count are shown even
        /// when the count is 0; with no time but a count of 3 the text is "Play count: 3"; with
        /// neither, "Never played".
        /// </summary>
        private void UpdatePlayStatistics()
        {
            var statsText = "";
            
            if (_tableEntry.LastPlayedUtc.HasValue)
            {
                // The stored time is UTC, so it is converted to the machine's local zone before
                // being formatted to the minute.
                var lastPlayedLocal = _tableEntry.LastPlayedUtc.Value.ToLocalTime();
                statsText = $"Last play time: {lastPlayedLocal:yyyy-MM-dd HH:mm} - Play count: {_tableEntry.PlayCount}";
            }
            else if (_tableEntry.PlayCount > 0)
            {
                statsText = $"Play count: {_tableEntry.PlayCount}";
            }
            else
            {
                statsText = "Never played";
            }
            
            PlayStatsTextBlock.Text = statsText;
        }

        /// <summary>
        /// Runs once at construction and reads only the folder text from the configuration, without
        /// checking that the folders exist, so a hint can name a folder that is missing.
        /// </summary>
        private void UpdateFolderHints()
        {
            // Update group box headers with configured button names
            var button1Name = string.IsNullOrWhiteSpace(_config.Button1Label) ? "Button 1" : _config.Button1Label;
            var button2Name = string.IsNullOrWhiteSpace(_config.Button2Label) ? "Button 2" : _config.Button2Label;
            var button3Name = string.IsNullOrWhiteSpace(_config.Button3Label) ? "Button 3" : _config.Button3Label;
            
            // FindName returns null when no element has that name, so the pattern match fails and
            // the header keeps whatever the markup set; Button 4 has no header here and gets only
            // a folder hint.
            if (this.FindName("Button1GroupBox") is GroupBox button1Group)
                button1Group.Header = $"{button1Name} Image";
            if (this.FindName("Button2GroupBox") is GroupBox button2Group)
                button2Group.Header = $"{button2Name} Image";
            if (this.FindName("Button3GroupBox") is GroupBox button3Group)
                button3Group.Header = $"{button3Name} Image";
            
            // A blank or whitespace-only folder gets the "no folder" message; any other value is
            // shown exactly as configured.
            if (!string.IsNullOrWhiteSpace(_config.Button1Folder))
                Button1FolderHint.Text = $"Folder: {_config.Button1Folder}";
            else
                Button1FolderHint.Text = "No folder configured in Universal Settings";

            if (!string.IsNullOrWhiteSpace(_config.Button2Folder))
                Button2FolderHint.Text = $"Folder: {_config.Button2Folder}";
            else
                Button2FolderHint.Text = "No folder configured in Universal Settings";

            if (!string.IsNullOrWhiteSpace(_config.Button3Folder))
                Button3FolderHint.Text = $"Folder: {_config.Button3Folder}";
            else
                Button3FolderHint.Text = "No folder configured in Universal Settings";

            if (!string.IsNullOrWhiteSpace(_config.Button4Folder))
                Button4FolderHint.Text = $"Folder: {_config.Button4Folder}";
            else
                Button4FolderHint.Text = "No folder configured in Universal Settings";
        }

        /// <summary>
        /// The picker starts in the Snap folder only when that folder exists, but the location
        /// check runs whenever the setting is non-blank, so with a blank setting an image from
        /// anywhere is accepted.
        /// </summary>
        private void BrowseSnapImage_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Snap Image",
                Filter = "Image Files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            if (!string.IsNullOrWhiteSpace(_config.SnapFolder) && Directory.Exists(_config.SnapFolder))
            {
                dialog.InitialDirectory = _config.SnapFolder;
            }

            if (dialog.ShowDialog() == true)
            {
                // Validate that the selected file is within the configured folder
                if (!string.IsNullOrWhiteSpace(_config.SnapFolder))
                {
                    // Both paths are made absolute and normalized first, so relative or dotted
                    // folder text is compared in its resolved form.
                    var selectedPath = Path.GetFullPath(dialog.FileName);
                    var folderPath = Path.GetFullPath(_config.SnapFolder);
                    
                    // A file passes when its full path begins with the folder plus a separator, so
                    // files in subfolders are accepted; on failure the warning is shown and the
                    // stored path is left unchanged.
                    if (!selectedPath.StartsWith(folderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                        !selectedPath.Equals(Path.Combine(folderPath, Path.GetFileName(selectedPath)), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show(
                            $"The selected image must be within the configured Snap folder:\n{_config.SnapFolder}",
                            "Invalid Image Location",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }
                }

                ((TableSettingsViewModel)DataContext).SnapImagePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Null marks the slot as empty, and Save then writes that null onto the entry.
        /// </summary>
        private void ClearSnapImage_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).SnapImagePath = null;
        }

        /// <summary>
        /// Follows the same steps as the Snap picker, applied to the Wheel folder and
        /// WheelImagePath.
        /// </summary>
        private void BrowseWheelImage_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Wheel Image",
                Filter = "Image Files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            if (!string.IsNullOrWhiteSpace(_config.WheelFolder) && Directory.Exists(_config.WheelFolder))
            {
                dialog.InitialDirectory = _config.WheelFolder;
            }

            if (dialog.ShowDialog() == true)
            {
                // Validate that the selected file is within the configured folder
                if (!string.IsNullOrWhiteSpace(_config.WheelFolder))
                {
                    var selectedPath = Path.GetFullPath(dialog.FileName);
                    var folderPath = Path.GetFullPath(_config.WheelFolder);
                    
                    if (!selectedPath.StartsWith(folderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                        !selectedPath.Equals(Path.Combine(folderPath, Path.GetFileName(selectedPath)), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show(
                            $"The selected image must be within the configured Wheel folder:\n{_config.WheelFolder}",
                            "Invalid Image Location",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }
                }

                ((TableSettingsViewModel)DataContext).WheelImagePath = dialog.FileName;
            }
        }

        private void ClearWheelImage_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).WheelImagePath = null;
        }

        /// <summary>
        /// The three button handlers differ only in the slot number they pass to BrowseButtonImage.
        /// </summary>
        private void BrowseButton1Image_Click(object sender, RoutedEventArgs e)
        {
            BrowseButtonImage(1);
        }

        private void BrowseButton2Image_Click(object sender, RoutedEventArgs e)
        {
            BrowseButtonImage(2);
        }

        private void BrowseButton3Image_Click(object sender, RoutedEventArgs e)
        {
            BrowseButtonImage(3);
        }

        /// <summary>
        /// Unlike Snap and Wheel, a button slot needs a configured folder that exists before the
        /// picker opens. The slot number selects both the folder and the view model property. A
        /// number outside 1 to 3 maps to a null folder and ends at the "not configured" warning.
        /// </summary>
        private void BrowseButtonImage(int buttonNumber)
        {
            var folder = buttonNumber switch
            {
                1 => _config.Button1Folder,
                2 => _config.Button2Folder,
                3 => _config.Button3Folder,
                _ => null
            };

            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                MessageBox.Show($"Button {buttonNumber} folder is not configured in Universal Settings.", "Folder Not Configured", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = $"Select Button {buttonNumber} Image",
                Filter = "Image Files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|All Files (*.*)|*.*",
                CheckFileExists = true,
                InitialDirectory = folder
            };

            if (dialog.ShowDialog() == true)
            {
                // Validate that the selected file is within the configured folder
                var selectedPath = dialog.FileName;
                // selectedDir only guards that the path has a directory part; the comparison below
                // uses the full file path.
                var selectedDir = Path.GetDirectoryName(selectedPath);
                
                // The check compares the file's path against the folder text as configured, ended
                // by a separator so that "C:\Buttons" does not match "C:\ButtonsOld", ignoring case.
                // On a mismatch, the stored path stays as it was.
                var folderRoot = Path.EndsInDirectorySeparator(folder) ? folder : folder + Path.DirectorySeparatorChar;
                if (selectedDir != null && selectedPath.StartsWith(folderRoot, StringComparison.OrdinalIgnoreCase))
                {
                    var viewModel = (TableSettingsViewModel)DataContext;
                    switch (buttonNumber)
                    {
                        case 1: viewModel.Button1ImagePath = dialog.FileName; break;
                        case 2: viewModel.Button2ImagePath = dialog.FileName; break;
                        case 3: viewModel.Button3ImagePath = dialog.FileName; break;
                    }
                }
                else
                {
                    MessageBox.Show(
                        $"The selected image must be within the configured Button {buttonNumber} folder:\n{folder}",
                        "Invalid Image Location",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
        }

        private void ClearButton1Image_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).Button1ImagePath = null;
        }

        private void ClearButton2Image_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).Button2ImagePath = null;
        }

        private void ClearButton3Image_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).Button3ImagePath = null;
        }

        /// <summary>
        /// Button 4 holds a video rather than an image but follows the same steps as
        /// BrowseButtonImage: it requires an existing folder, starts the picker there, and accepts
        /// only files under that folder.
        /// </summary>
        private void BrowseButton4Video_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_config.Button4Folder) || !Directory.Exists(_config.Button4Folder))
            {
                MessageBox.Show("Button 4 folder is not configured in Universal Settings.", "Folder Not Configured", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Button 4 Video",
                Filter = "Video Files (*.mp4;*.webm;*.avi;*.mkv)|*.mp4;*.webm;*.avi;*.mkv|All Files (*.*)|*.*",
                CheckFileExists = true,
                InitialDirectory = _config.Button4Folder
            };

            if (dialog.ShowDialog() == true)
            {
                // Validate that the selected file is within the configured folder
                var selectedPath = dialog.FileName;
                var selectedDir = Path.GetDirectoryName(selectedPath);
                
                // Uses the same prefix rule as the button images: the folder text is not resolved,
                // a trailing separator is added if missing, and case is ignored.
                var folderRoot = Path.EndsInDirectorySeparator(_config.Button4Folder) ? _config.Button4Folder : _config.Button4Folder + Path.DirectorySeparatorChar;
                if (selectedDir != null && selectedPath.StartsWith(folderRoot, StringComparison.OrdinalIgnoreCase))
                {
                    ((TableSettingsViewModel)DataContext).Button4VideoPath = dialog.FileName;
                }
                else
                {
                    MessageBox.Show(
                        $"The selected video must be within the configured Button 4 folder:\n{_config.Button4Folder}",
                        "Invalid Video Location",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
        }

        private void ClearButton4Video_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).Button4VideoPath = null;
        }

        /// <summary>
        /// The launcher has no configured folder, so any existing file the picker returns is stored
        /// without a location check.
        /// </summary>
        private void BrowseAlternativeLauncher_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Alternative Launcher",
                Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            if (dialog.ShowDialog() == true)
            {
                ((TableSettingsViewModel)DataContext).AlternativeLauncher = dialog.FileName;
            }
        }

        private void ClearAlternativeLauncher_Click(object sender, RoutedEventArgs e)
        {
            ((TableSettingsViewModel)DataContext).AlternativeLauncher = null;
        }

        /// <summary>
        /// Copies every edited value back onto the entry the caller passed in, then sets
        /// DialogResult to true so the caller's ShowDialog returns true.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (TableSettingsViewModel)DataContext;
            viewModel.ApplyToTableEntry(_tableEntry);
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller that nothing was saved; the entry was never touched, because
            // only the view model held the edits.
            DialogResult = false;
            Close();
        }
    }
}
