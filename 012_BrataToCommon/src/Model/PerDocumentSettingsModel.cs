/*
 * Holds one document's flag for the background colouring of marks and raises PropertyChanged with
 * the property's name only when the stored value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Common.Model
{
    /// <summary>
    /// Display settings of one open document, such as the background colouring of marks.
    /// </summary>
    public sealed class PerDocumentSettingsModel : INotifyPropertyChanged
    {
        private bool _backgroundColorEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool BackgroundColorEnabled
        {
            get => _backgroundColorEnabled;
            set
            {
                // Setting the value it already has raises no event, so views bound to it neither
                // redraw for nothing nor feed the change back in a loop.
                if (value == _backgroundColorEnabled) return;
                _backgroundColorEnabled = value;
                NotifyPropertyChanged();
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
