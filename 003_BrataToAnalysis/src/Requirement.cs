/*
 * Models one parsed requirement. FullText, DisplayId and IncludeInAnalysis raise PropertyChanged
 * only when the new value differs from the stored one. SortPriority is stored without any
 * notification. Equality and hashing both use all five values, so separate instances with
 * identical content compare equal.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Analysis
{
    /// <summary>
    /// Represents a single requirement item as output by the parser.
    /// </summary>
    /// <remarks>
    /// Inherits from INotifyPropertyChanged to abstract MVVM binding for the Doc class and its children,
    /// enabling real-time update of Analysis UI when underlying Word document is modified.
    /// </remarks>
    [System.Diagnostics.DebuggerDisplay("Id = {Id}, FullText = {FullText}")]
    public sealed class Requirement : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults mean a new requirement has empty text and display id and is included in
        /// analysis. OfficeId has no default and starts null.
        /// </summary>
        string _fullText = "";
        string _displayId = "";
        bool _includeInAnalysis = true;
        long _sortPriority;

        public Requirement(string id, string displayId = null)
        {
            OfficeId = id ;
            // A null or empty display id keeps the empty-string default rather than storing null.
            if (!string.IsNullOrEmpty(displayId))
            {
                _displayId = displayId;
            }
        }

        public Requirement()
        {
        }

        public string OfficeId { get; set; }

        public string FullText
        {
            get => _fullText;
            set
            {
                // The comparison uses the raw incoming value, but the stored text has "\r\a"
                // replaced. Setting the same text again when it contains that pair still counts as
                // a change and notifies.
                if (value != _fullText)
                {
                    _fullText = value;
                    // Example: "Shall run\r\a" is stored as "Shall run\n".
                    _fullText = value.Replace("\r\a", "\n");
                    NotifyPropertyChanged();
                }
            }
        }

        public string DisplayId
        {
            get => _displayId;
            set
            {
                if (value != _displayId)
                {
                    _displayId = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IncludeInAnalysis
        {
            get => _includeInAnalysis;
            set
            {
                if (value != _includeInAnalysis)
                {
                    _includeInAnalysis = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public long SortPriority
        {
            get => _sortPriority;
            set
            {
                _sortPriority = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, for example "DisplayId",
        /// so setters pass no argument.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(property));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is Requirement other))
                return false;

            // Ordinal comparison makes any case or character difference count, so "REQ-1" and
            // "req-1" are unequal.
            return string.Equals(OfficeId, other.OfficeId, System.StringComparison.Ordinal)
                && string.Equals(FullText, other.FullText, System.StringComparison.Ordinal)
                && string.Equals(DisplayId, other.DisplayId, System.StringComparison.Ordinal)
                && IncludeInAnalysis == other.IncludeInAnalysis
                && SortPriority == other.SortPriority;
        }

        /// <summary>
        /// Hashes the same five values that Equals compares, so equal requirements get equal
        /// hashes. Unchecked lets the multiply-and-add wrap on overflow. Because all five are
        /// mutable, changing one alters the hash of an instance already stored in a hashed
        /// collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (OfficeId != null ? OfficeId.GetHashCode() : 0);
                hash = hash * 23 + (FullText != null ? FullText.GetHashCode() : 0);
                hash = hash * 23 + (DisplayId != null ? DisplayId.GetHashCode() : 0);
                hash = hash * 23 + IncludeInAnalysis.GetHashCode();
                hash = hash * 23 + SortPriority.GetHashCode();
                return hash;
            }
        }
    }
}
