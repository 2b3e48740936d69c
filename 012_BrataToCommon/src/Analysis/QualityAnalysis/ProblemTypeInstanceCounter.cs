using BrataTo.Analysis.Quality;
using System.ComponentModel;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// How many problems of one type the shown results hold; an entry of the problem filter list.
    /// A null Type stands for all types.
    /// </summary>
    public class ProblemTypeInstanceCounter : INotifyPropertyChanged
    {
        private int _count;

        public ProblemTypeInstanceCounter(ProblemTypeIdentifier? type)
        {
            Type = type;
        }

        public ProblemTypeIdentifier? Type { get; }

        public int Count
        {
            get => _count;
            set
            {
                if (_count != value)
                {
                    _count = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
