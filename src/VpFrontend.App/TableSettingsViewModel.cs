/*
 * Holds editable copies of one table entry's settings for the settings window. The constructor
 * reads them from a TableEntry, bindings and the window's handlers change them, and
 * ApplyToTableEntry writes them back onto an entry. Each setter raises PropertyChanged only when
 * the value actually differs, and CallerMemberName fills in the property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VpFrontend.Core.Models;

namespace VpFrontend.App
{
    /// <summary>
    /// ViewModel for TableSettingsDialog.
    /// </summary>
    public class TableSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These fields start with the entry's values and are changed afterwards only through the
        /// property setters below, so every change goes through the equality check and the
        /// notification.
        /// </summary>
        private string? _snapImagePath;
        private string? _wheelImagePath;
        private string? _button1ImagePath;
        private string? _button2ImagePath;
        private string? _button3ImagePath;
        private string? _button4VideoPath;
        private string? _alternativeLauncher;
        private bool _isFavorite;

        public TableSettingsViewModel(TableEntry tableEntry)
        {
            // TableName is copied for display only and is not written back by ApplyToTableEntry.
            TableName = tableEntry.DisplayName;
            _snapImagePath = tableEntry.SnapImagePath;
            _wheelImagePath = tableEntry.WheelImagePath;
            _button1ImagePath = tableEntry.Button1ImagePath;
            _button2ImagePath = tableEntry.Button2ImagePath;
            _button3ImagePath = tableEntry.Button3ImagePath;
            _button4VideoPath = tableEntry.Button4VideoPath;
            _alternativeLauncher = tableEntry.AlternativeLauncher;
            _isFavorite = tableEntry.IsFavorite;
        }

        public string TableName { get; }

        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                // Setting the same value again raises no notification, so bindings are not
                // refreshed for unchanged input.
                if (_isFavorite != value)
                {
                    _isFavorite = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? SnapImagePath
        {
            get => _snapImagePath;
            set
            {
                // String != compares by value and counts case, so choosing the same path again
                // raises nothing, while the same path in a different case counts as a change.
                if (_snapImagePath != value)
                {
                    _snapImagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? WheelImagePath
        {
            get => _wheelImagePath;
            set
            {
                if (_wheelImagePath != value)
                {
                    _wheelImagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? Button1ImagePath
        {
            get => _button1ImagePath;
            set
            {
                if (_button1ImagePath != value)
                {
                    _button1ImagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? Button2ImagePath
        {
            get => _button2ImagePath;
            set
            {
                if (_button2ImagePath != value)
                {
                    _button2ImagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? Button3ImagePath
        {
            get => _button3ImagePath;
            set
            {
                if (_button3ImagePath != value)
                {
                    _button3ImagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? Button4VideoPath
        {
            get => _button4VideoPath;
            set
            {
                if (_button4VideoPath != value)
                {
                    _button4VideoPath = value;
                    OnPropertyChanged();
                }
            }
        }

        public string? AlternativeLauncher
        {
            get => _alternativeLauncher;
            set
            {
                if (_alternativeLauncher != value)
                {
                    _alternativeLauncher = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Writes all eight editable values onto the given entry, including nulls from cleared
        /// slots, without checking which ones changed; TableName is left alone.
        /// </summary>
        public void ApplyToTableEntry(TableEntry tableEntry)
        {
            tableEntry.SnapImagePath = SnapImagePath;
            tableEntry.WheelImagePath = WheelImagePath;
            tableEntry.Button1ImagePath = Button1ImagePath;
            tableEntry.Button2ImagePath = Button2ImagePath;
            tableEntry.Button3ImagePath = Button3ImagePath;
            tableEntry.Button4VideoPath = Button4VideoPath;
            tableEntry.AlternativeLauncher = AlternativeLauncher;
            tableEntry.IsFavorite = IsFavorite;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
