/*
 * Bundles the configuration entity models the editor binds to with two bool flags that raise
 * PropertyChanged. The four models are set once in the constructor and exposed read-only. Only
 * EarsEnabled and CanEdit change later. Each setter raises the event only when the value really
 * differs, so bindings are not refreshed for a no-op assignment. NotifyPropertyChanged takes the
 * caller's member name, so each setter reports its own property.
 */
#nullable enable

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Controls.Config.ViewModels
{
    /// <summary>
    /// Everything the configuration editor shows: problem types, exclusion prefixes, units and
    /// glossary from the configuration, plus the EARS option and whether the user may edit.
    /// </summary>
    public sealed class AnalysisConfigurationModel : INotifyPropertyChanged
    {
        private bool _earsEnabled;
        private bool _canEdit;

        public AnalysisConfigurationModel(UnitConsistencyEntityModel unitConsistency, ProblemTypeEntityModel exclusionPrefixes, List<ProblemTypeEntityModel> problemTypes, GlossaryEntityModel glossary)
        {
            UnitConsistency = unitConsistency;
            ExclusionPrefixes = exclusionPrefixes;
            // The caller's list instance is kept and only exposed as IReadOnlyList, so later
            // changes the caller makes to that list still show through here.
            ProblemTypes = problemTypes;
            Glossary = glossary;
        }

        public UnitConsistencyEntityModel UnitConsistency { get; }

        public ProblemTypeEntityModel ExclusionPrefixes { get; }

        public IReadOnlyList<ProblemTypeEntityModel> ProblemTypes { get; }

        public GlossaryEntityModel Glossary { get; }

        public bool EarsEnabled
        {
            get => _earsEnabled;
            set
            {
                if (value != _earsEnabled)
                {
                    _earsEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (value != _canEdit)
                {
                    _canEdit = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
