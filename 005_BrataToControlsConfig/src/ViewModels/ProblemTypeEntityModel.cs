/*
 * Models problem types that each own a list of phrase patterns, and patterns whose editable
 * Phrases list is kept in step with a fixed set of suggested examples. Each add, remove or clear
 * on Phrases updates the InUse flag of the example with the same text through a CollectionChanged
 * handler; in-place replacements are not handled there, so the edit paths mark examples by hand
 * around the swap. Add and edit paths reject blank text, text already listed and text found in an
 * exclusion model's phrases, either through routed-command CanExecute handlers or through Try
 * methods that return an EPhraseListModifyResult.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BrataTo.Controls.Config.ViewModels
{
    using BrataTo.Controls.WpfControls;

    public sealed class ProblemTypeEntityModel : EntityViewModel, IEnumerable<PhrasePatternResourceModel>
    {
        public ProblemTypeEntityModel(Guid id, string displayName, string description) 
            : base(id, displayName, description)
        {
            PhrasePatterns = new ObservableCollection<PhrasePatternResourceModel>();
        }

        public ObservableCollection<PhrasePatternResourceModel> PhrasePatterns { get; }

        /// <summary>
        /// Also records this type on the pattern, so a pattern added to two types lists both in
        /// ReferingConfigs, and adding it twice to one type records that type twice.
        /// </summary>
        public void Add(PhrasePatternResourceModel resource)
        {
            PhrasePatterns.Add(resource);
            resource.AddRefConfig(this);
        }

        public IEnumerator<PhrasePatternResourceModel> GetEnumerator()
        {
            return PhrasePatterns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return PhrasePatterns.GetEnumerator();
        }
    }


    public sealed class PhrasePatternResourceModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static commands shared by all patterns; the instance Executed and CanExecute methods
        /// below have the handler signatures for them.
        /// </summary>
        public static RoutedCommand RemovePhraseCmd = new RoutedCommand();
        public static RoutedCommand AddPhraseCommand = new RoutedCommand();
        public static RoutedCommand BeginEditCommand = new RoutedCommand();
        public static RoutedCommand SaveEditCommand = new RoutedCommand();
        public static RoutedCommand AddExampleCommand = new RoutedCommand();

        private readonly List<string> _compareState;
        private readonly List<ProblemTypeEntityModel> _referingConfigs;
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Other patterns whose phrases this pattern may not take; the add and edit checks consult
        /// it.
        /// </summary>
        private readonly List<PhrasePatternResourceModel> _exclusionModels;
        private int _selectedExampleIndex;
        private int _selectedPhraseIndex;
        private EPhraseListModifyResult? _phraseAddResult;

        public EPhraseListModifyResult? PhraseAddResult
        {
            get { return _phraseAddResult; }
            set
            {
                if (_phraseAddResult != value)
                {
                    _phraseAddResult = value;
                    NotifyPropertyChanged();
                }
                
            }
        }

        public Guid Id { get; }

        public string Alias { get; }
        public string Description { get; }

        public ObservableCollection<string> Phrases { get; }

        public ObservableCollection<ExamplePhraseEntry> Examples { get; }

        public void AddExclusionModel(PhrasePatternResourceModel resourceModel)
        {
            ExclusionModels.Add(resourceModel);
        }

        public IReadOnlyList<ProblemTypeEntityModel> ReferingConfigs => _referingConfigs;

        public void RemovePhraseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a string; removing it raises a Remove change that clears the
            // matching example's InUse.
            string phrase = (string)e.Parameter;
            Phrases.Remove(phrase);
        }

        public void AddPhraseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Phrases.Add((string)e.Parameter);
        }


        public void AddPhraseCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both list checks are exact and case-sensitive: with "Foo" listed, "foo" is allowed
            // here.
            string? phrase = (string)e.Parameter;
            bool canExecute =
                !string.IsNullOrWhiteSpace(phrase)
                && !Phrases.Contains(phrase) 
                && !ExclusionModels.Any(m => m.Phrases.Contains(phrase));
            e.CanExecute = canExecute;
        }

        public void SaveEditCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string newStruct = (string)e.Parameter;
            // Index assignment raises Replace, which Phrases_CollectionChanged ignores, so the old
            // text's example is released and the new text's example claimed explicitly on either
            // side of it.
            UpdateExample(Phrases[SelectedPhraseIndex], false);
            Phrases[SelectedPhraseIndex] = newStruct;
            UpdateExample(newStruct, true);
        }

        public void SaveEditCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Trims the text, treats a non-string parameter as empty, and requires
            // SelectedPhraseIndex inside the list, so -1 with an empty list disables the command.
            string newPhrase = (e.Parameter as string)?.Trim() ?? string.Empty;
            bool canExecute =
                SelectedPhraseIndex >= 0 && SelectedPhraseIndex < Phrases.Count
                && !string.IsNullOrWhiteSpace(newPhrase)
                && !Phrases.Contains(newPhrase)
                && !ExclusionModels.Any(m => m.Phrases.Contains(newPhrase));
            e.CanExecute = canExecute;
        }

        public void AddExampleCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Adding the text raises Add, which marks this example InUse, so the CanExecute below
            // turns false for it afterwards.
            if (e.Parameter is ExamplePhraseEntry entry && !entry.InUse)
            {
                Phrases.Add(entry.Text);
            }
        }

        public void AddExampleCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is ExamplePhraseEntry { InUse: false };
        }

        public int SelectedPhraseIndex
        {
            get => _selectedPhraseIndex;
            set
            {
                if (value != _selectedPhraseIndex)
                {
                    _selectedPhraseIndex = value;
                    NotifyPropertyChanged();
                }
            }
        }


        public List<PhrasePatternResourceModel> ExclusionModels => _exclusionModels;

        public PhrasePatternResourceModel(Guid id, string name, string description, IReadOnlyList<string> phrases, IReadOnlyList<string> examples)
        {
            Id = id;
            Alias = name ?? throw new ArgumentNullException(nameof(name));
            Description = description ?? throw new ArgumentNullException(nameof(description));

            _compareState = new List<string>(phrases);
            
            Phrases = new ObservableCollection<string>(phrases);
            Phrases.CollectionChanged += Phrases_CollectionChanged;

            // Phrases must exist before this runs, because each example's starting InUse is read
            // from it.
            Examples = new ObservableCollection<ExamplePhraseEntry>(
                examples.Select(m => new ExamplePhraseEntry(m){InUse = Phrases.Contains(m)})
                        .ToArray());

            _referingConfigs = new List<ProblemTypeEntityModel>();
            _exclusionModels = new List<PhrasePatternResourceModel>();
            // Selected indexes start at the first item, or at -1 when the list is empty.
            _selectedExampleIndex = Examples.Count > 0 ? 0 : -1;
            _selectedPhraseIndex = Phrases.Count > 0 ? 0 : -1;
        }

        private void Phrases_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is cast without a check, so this handler is only suited to the Phrases
            // collection it is attached to.
            var observableSender = (ObservableCollection<string>)sender!;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (string? entry in e.NewItems!)
                    {
                        UpdateExample(entry!, inUse: true);
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (string? entry in e.OldItems!)
                    {
                        UpdateExample(entry!, inUse: false);
                    }
                    break;
                }
                // Clear raises Reset; every example is rechecked against the collection, which
                // after a clear leaves all of them unused.
                case NotifyCollectionChangedAction.Reset:
                {
                    foreach (var entry in Examples)
                    {
                        entry.InUse = observableSender.Contains(entry.Text);
                    }
                    break;
                }

                // Move does not change which texts are present, and Replace is handled by the
                // callers through UpdateExample.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    return;
            }
        }

        private void UpdateExample(string value, bool inUse)
        {
            // Ordinal, case-sensitive match; text with no example is ignored, and two examples
            // with the same text would make SingleOrDefault throw.
            var entry = Examples.SingleOrDefault(m => string.Equals(m.Text, value));

            if (entry != null)
            {
                entry.InUse = inUse;
            }
        }

        /// <summary>
        /// Trims first and throws on null. With "Foo" listed, "  foo " trims to "foo" and returns
        /// DuplicateInternal because this check ignores case, while the exclusion check is exact.
        /// On success the new phrase becomes the selected one.
        /// </summary>
        public EPhraseListModifyResult TryAddNewText(string text)
        {
            text = text?.Trim() ?? throw new ArgumentNullException(nameof(text));
            if (Phrases.Any(phrase => string.Equals(phrase, text, StringComparison.OrdinalIgnoreCase)))
            {
                return EPhraseListModifyResult.DuplicateInternal;
            }
            else if (ExclusionModels.Any(m => m.Phrases.Contains(text)))
            {
                return EPhraseListModifyResult.DuplicateExternal;
            }
            else
            {
                Phrases.Add(text);
                SelectedPhraseIndex = Phrases.Count - 1;
                return EPhraseListModifyResult.Ok;
            }
        }

        /// <summary>
        /// An index out of range throws before the text is examined, and unchanged text returns Ok
        /// without touching the list.
        /// </summary>
        public EPhraseListModifyResult TryEditText(int index, string text)
        {
            if (index < 0 || index >= Phrases.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            text = text?.Trim() ?? throw new ArgumentNullException(nameof(text));

            if (string.Equals(Phrases[index], text))
            {
                return EPhraseListModifyResult.Ok;
            }

            // Exact comparison, so changing only the case of a phrase, such as "foo" to "Foo", is
            // accepted.
            if (Phrases.Contains(text))
            {
                return EPhraseListModifyResult.DuplicateInternal;
            }

            if (ExclusionModels.Any(m => m.Phrases.Contains(text)))
            {
                return EPhraseListModifyResult.DuplicateExternal;
            }

            // Same release and claim around the Replace as in SaveEditCmdExecuted, because the
            // collection handler skips Replace.
            UpdateExample(Phrases[index], false);
            Phrases[index] = text;
            UpdateExample(text, true);
            return EPhraseListModifyResult.Ok;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void AddRefConfig(ProblemTypeEntityModel analysisEntityViewModel)
        {
            _referingConfigs.Add(analysisEntityViewModel);
        }
    }

    /// <summary>
    /// Suggested phrase text plus whether it currently appears in the owning pattern's Phrases;
    /// InUse notifies only on real changes.
    /// </summary>
    public sealed class ExamplePhraseEntry : INotifyPropertyChanged
    {
        private bool _inUse;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ExamplePhraseEntry(string text)
        {
            Text = text ?? throw new ArgumentNullException(nameof(text));
            _inUse = false;
        }

        public bool InUse
        {
            get => _inUse;
            set 
            {
                if (value != _inUse)
                {
                    _inUse = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Text { get; }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class ExambleResourceModel
    {
    }
}
