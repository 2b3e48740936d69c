/*
 * Backing data for the auto-find progress window: a description, a percentage and a message. Every
 * setter raises PropertyChanged with its own property name, even when the value is unchanged, so
 * bound views refresh on each set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Word.RequirementMarking.Finder
{
    /// <summary>
    /// What the auto-find progress window shows.
    /// </summary>
    internal sealed class AutoFindProgressViewModel : INotifyPropertyChanged
    {
        private string _descrption;
        private int _progressPercent;
        private string _progressMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Descrption
        {
            get => _descrption;
            set { _descrption = value; NotifyPropertyChanged(); }
        }

        public int ProgressPercent
        {
            get => _progressPercent;
            set { _progressPercent = value; NotifyPropertyChanged(); }
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set { _progressMessage = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter reports itself
        /// without a string literal; called from anywhere else, it would report that member's name
        /// instead.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string property = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
