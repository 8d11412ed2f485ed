/*
 * A setup dialog in which click handlers pick table folders, executables and media folders and
 * store them in a SetupViewModel built from the AppConfig that was passed in. The view model is
 * the window's DataContext, so the bound controls show its values. Save checks the hotkey, calls
 * ApplyToConfig on that same AppConfig instance, persists it through ConfigService and closes with
 * DialogResult true. Cancel closes with false and calls neither. Each folder picker tries
 * OpenFolderDialog first; if that throws NotSupportedException, it uses an OpenFileDialog and
 * keeps the directory part of the chosen path.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using VpFrontend.App.ViewModels;
using VpFrontend.Core.Models;
using VpFrontend.Core.Services;
using Forms = System.Windows.Forms;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
namespace VpFrontend.App
{
    public partial class SetupWindow : Window
    {
        /// <summary>
        /// Holds everything the handlers edit; the controls bind to it through DataContext.
        /// </summary>
        private readonly SetupViewModel _viewModel;
        /// <summary>
        /// The caller's own instance, handed to ApplyToConfig and then to ConfigService.Save when
        /// the user saves.
        /// </summary>
        private readonly AppConfig _config;
        private readonly ConfigService _configService;

        public SetupWindow(AppConfig config, ConfigService configService)
        {
            // InitializeComponent must run before the handlers use the named controls, such as
            // FoldersListBox.
            InitializeComponent();
            _config = config;
            _configService = configService;
            // The view model takes its starting values from the config.
            _viewModel = new SetupViewModel(config);
            DataContext = _viewModel;
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Title = "Select Table Folder"
                };
                if (dialog.ShowDialog() == true)
                {
                    var folder = dialog.FolderName;
                    // A blank or nonexistent path is dropped without any message.
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        // The duplicate check ignores case, so "C:\Tables" is skipped if
                        // "c:\tables" is already listed. "C:\Tables\" with a trailing separator is
                        // still treated as a different entry.
                        if (!_viewModel.TableFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                        {
                            _viewModel.TableFolders.Add(folder);
                        }
                    }
                }
            }
            catch (System.NotSupportedException)
            {
                // Fallback for systems where OpenFolderDialog doesn't work
                var dialog = new OpenFileDialog
                {
                    Title = "Select Table Folder",
                    CheckFileExists = false,
                    CheckPathExists = true,
                    FileName = "Folder Selection"
                };
                // This is the fallback path. The placeholder file name "Folder Selection" lets the
                // user confirm while inside a folder, because CheckFileExists is false.
                if (dialog.ShowDialog() == true)
                {
                    // Stripping the file name leaves the folder, so "C:\Tables\Folder Selection"
                    // becomes "C:\Tables".
                    var folder = System.IO.Path.GetDirectoryName(dialog.FileName);
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        if (!_viewModel.TableFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                        {
                            _viewModel.TableFolders.Add(folder);
                        }
                    }
                }
            }
        }

        private void RemoveFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, the pattern match fails and the click does nothing.
            if (FoldersListBox.SelectedItem is string folder)
            {
                _viewModel.TableFolders.Remove(folder);
            }
        }

        private void AddExecutableButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select Visual Pinball Executable",
                Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*",
                CheckFileExists = true
            };
            if (dialog.ShowDialog() == true)
            {
                var exePath = dialog.FileName;
                // The display name is the file name without its extension, so
                // "C:\VP\VPinballX.exe" gives "VPinballX".
                var filename = System.IO.Path.GetFileNameWithoutExtension(exePath);
                
                // Each add gets a fresh GUID string as its Id, so picking the same exe twice gives
                // two distinct profiles. Unlike table folders, executables are not checked for
                // duplicates.
                var newProfile = new ExecutableProfile
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = filename,
                    ExePath = exePath
                };
                _viewModel.Executables.Add(newProfile);
            }
        }

        private void EditExecutableButton_Click(object sender, RoutedEventArgs e)
        {
            if (ExecutablesListBox.SelectedItem is ExecutableProfile profile)
            {
                // Simple rename dialog
                var dialog = new InputDialog("Edit Executable Name", "Name:", profile.Name);
                if (dialog.ShowDialog() == true)
                {
                    // Renames the profile object in place rather than replacing it in the
                    // collection.
                    profile.Name = dialog.ResponseText;
                    // Refresh redraws the list so the new name appears.
                    ExecutablesListBox.Items.Refresh();
                }
            }
        }

        private void RemoveExecutableButton_Click(object sender, RoutedEventArgs e)
        {
            if (ExecutablesListBox.SelectedItem is ExecutableProfile profile)
            {
                _viewModel.Executables.Remove(profile);
                // Clearing DefaultExecutable here stops it from pointing at a profile that is no
                // longer in the list. The check uses ==.
                if (_viewModel.DefaultExecutable == profile)
                {
                    _viewModel.DefaultExecutable = null;
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate hotkey
            if (string.IsNullOrWhiteSpace(_viewModel.HotkeyKey))
            {
                // A blank or whitespace hotkey stops the save here, before ApplyToConfig runs, so
                // the config is not touched.
                MessageBox.Show("Please enter a hotkey.", "Invalid Hotkey", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Apply changes to config
            _viewModel.ApplyToConfig(_config);

            // Save to file
            try
            {
                // ApplyToConfig runs outside the try, so only failures from Save are caught. On a
                // failure the error is shown and the window stays open.
                _configService.Save(_config);
                // DialogResult is set only after the save succeeds, so a true result means the
                // file was written.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving configuration:\n{ex.Message}", "Save Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BrowseButton1Folder_Click(object sender, RoutedEventArgs e)
        {
            // The four browse buttons share one picker and differ only in the button number, which
            // selects the target property.
            BrowseForButtonFolder(1);
        }

        private void BrowseButton2Folder_Click(object sender, RoutedEventArgs e)
        {
            BrowseForButtonFolder(2);
        }

        private void BrowseButton3Folder_Click(object sender, RoutedEventArgs e)
        {
            BrowseForButtonFolder(3);
        }

        private void BrowseButton4Folder_Click(object sender, RoutedEventArgs e)
        {
            BrowseForButtonFolder(4);
        }

        private void BrowseSnapFolder_Click(object sender, RoutedEventArgs e)
        {
            // Snap and Wheel share BrowseForFolder. The lambda chooses which property receives the
            // folder, and the name only builds the title, for example "Select Snap Image Folder".
            BrowseForFolder("Snap", (folder) => _viewModel.SnapFolder = folder);
        }

        private void BrowseWheelFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder("Wheel", (folder) => _viewModel.WheelFolder = folder);
        }

        /// <summary>
        /// setFolder is called only for a non-blank folder that exists. If the user cancels or
        /// picks an invalid folder, the current value stays as it is.
        /// </summary>
        private void BrowseForFolder(string folderName, Action<string> setFolder)
        {
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Title = $"Select {folderName} Image Folder"
                };
                if (dialog.ShowDialog() == true)
                {
                    var folder = dialog.FolderName;
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        setFolder(folder);
                    }
                }
            }
            catch (System.NotSupportedException)
            {
                // OpenFolderDialog might not be available on all systems
                // Fall back to OpenFileDialog folder picker hack
                var dialog = new OpenFileDialog
                {
                    Title = $"Select {folderName} Image Folder",
                    CheckFileExists = false,
                    CheckPathExists = true,
                    FileName = "Folder Selection"
                };
                // This is the fallback picker, used when OpenFolderDialog throws
                // NotSupportedException. The placeholder name lets a folder be confirmed, and
                // GetDirectoryName below removes it.
                if (dialog.ShowDialog() == true)
                {
                    var folder = System.IO.Path.GetDirectoryName(dialog.FileName);
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        setFolder(folder);
                    }
                }
            }
        }

        private void BrowseForButtonFolder(int buttonNumber)
        {
            try
            {
                // Button 4 gets a title that asks for a video folder; buttons 1 to 3 ask for an
                // image folder.
                var dialog = new OpenFolderDialog
                {
                    Title = buttonNumber == 4 ? $"Select Button {buttonNumber} Video Folder" : $"Select Button {buttonNumber} Image Folder"
                };
                if (dialog.ShowDialog() == true)
                {
                    var folder = dialog.FolderName;
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        // A buttonNumber outside 1 to 4 matches no case, so the chosen folder is
                        // discarded.
                        switch (buttonNumber)
                        {
                            case 1:
                                _viewModel.Button1Folder = folder;
                                break;
                            case 2:
                                _viewModel.Button2Folder = folder;
                                break;
                            case 3:
                                _viewModel.Button3Folder = folder;
                                break;
                            case 4:
                                _viewModel.Button4Folder = folder;
                                break;
                        }
                    }
                }
            }
            catch (System.NotSupportedException)
            {
                // Fallback for systems where OpenFolderDialog doesn't work
                var dialog = new OpenFileDialog
                {
                    Title = buttonNumber == 4 ? $"Select Button {buttonNumber} Video Folder" : $"Select Button {buttonNumber} Image Folder",
                    CheckFileExists = false,
                    CheckPathExists = true,
                    FileName = "Folder Selection"
                };
                // The fallback repeats the same title choice, the placeholder file name and the
                // switch on buttonNumber.
                if (dialog.ShowDialog() == true)
                {
                    // For example, "D:\Media\Folder Selection" yields "D:\Media".
                    var folder = System.IO.Path.GetDirectoryName(dialog.FileName);
                    if (!string.IsNullOrWhiteSpace(folder) && System.IO.Directory.Exists(folder))
                    {
                        switch (buttonNumber)
                        {
                            case 1:
                                _viewModel.Button1Folder = folder;
                                break;
                            case 2:
                                _viewModel.Button2Folder = folder;
                                break;
                            case 3:
                                _viewModel.Button3Folder = folder;
                                break;
                            case 4:
                                _viewModel.Button4Folder = folder;
                                break;
                        }
                    }
                }
            }
        }
    }
}
