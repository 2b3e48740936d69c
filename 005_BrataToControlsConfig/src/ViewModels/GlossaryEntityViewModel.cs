/*
 * Holds a glossary as an observable list of phrase and definition entries, and finds phrases that
 * collide once whitespace is collapsed and the first letter lowercased. PopulateDuplicates groups
 * the entries it is given by that key and keeps only groups with more than one member. It marks
 * every later member of a group as not retained, then listens to each duplicate so
 * AllDuplicatesResolved is recomputed whenever a retain choice changes. Import replaces the list
 * wholesale and records how many entries arrived; export writes the list to a CSV file the user
 * picks.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Win32;
using BrataTo.Controls.WpfControls;

namespace BrataTo.Controls.Config.ViewModels
{
    

    public sealed class GlossaryEntityModel : IEnumerable<GlossaryResourceModel>, INotifyPropertyChanged
    {
        #region Public Properties 

        public Guid Id { get; }


        public ObservableCollection<GlossaryResourceModel> GlossaryEntries { get; }

        /// <summary>
        /// The handler casts its argument to GlossaryEntityModel, so this command must be executed
        /// with the owning model as its parameter.
        /// </summary>
        public ICommand ExportCommand { get; } = new CommandBase<GlossaryEntityModel>(ExportExecute);

        public ICommand ResetImportCountCommand { get; } = new CommandBase<GlossaryEntityModel>(ResetImportCountExecute);
        
        private bool _enabled;

        private int _importCount;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged; OverWriteGlossary stores the
        /// number of imported entries here and ResetImportCountCommand sets it back to zero.
        /// </summary>
        public int ImportCount
        {
            get { return _importCount; }
            set
            {
                _importCount = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Maps each comparison key that occurs more than once to all entries sharing it, in input
        /// order; PopulateDuplicates rebuilds it.
        /// </summary>
        public Dictionary<string, List<GlossaryResourceModel>> DuplicatePhraseToResourcesMap
        {
            get { return _duplicatePhraseToResourcesMap; }
            private set { _duplicatePhraseToResourcesMap = value; }
        }

        /// <summary>
        /// Flat list of every entry in a duplicated group, first members included; each entry here
        /// has this model's change handler attached.
        /// </summary>
        public ObservableCollection<GlossaryResourceModel> Duplicates
        {
            get { return _duplicates; }
            private set { _duplicates = value; }
        }

        /// <summary>
        /// True when each duplicated key has exactly one retained entry; with no duplicates at all,
        /// the check over an empty map gives true.
        /// </summary>
        public bool AllDuplicatesResolved
        {
            get => _allDuplicatesResolved;
            private set
            {
                if (_allDuplicatesResolved != value)
                {
                    _allDuplicatesResolved = value;
                    NotifyPropertyChanged();
                }
                    
            }
        }

        #endregion

        #region Private Members
        private Dictionary<string, List<GlossaryResourceModel>> _duplicatePhraseToResourcesMap = new Dictionary<string, List<GlossaryResourceModel>>();
        private ObservableCollection<GlossaryResourceModel> _duplicates = new ObservableCollection<GlossaryResourceModel>();
        private List<GlossaryResourceModel> _discardedDuplicates = new List<GlossaryResourceModel>();
        #endregion

        private static void ExportExecute(object obj)
        {
            GlossaryEntityModel model = (GlossaryEntityModel)obj;
            var dialog = new SaveFileDialog
            {
                DefaultExt = ".csv",
                Filter = "CSV Files (*.csv)|*.csv",
            };
            // ShowDialog returns null or false when the user cancels, and only true leads to a
            // write.
            bool? returnVal = dialog.ShowDialog();
            
            if (returnVal == true)
            {
                // Writes the whole GlossaryEntries collection to the path chosen in the dialog.
                GlossaryCsvReaderWriter.TryWriteGlossaryCsv(dialog.FileName, model.GlossaryEntries);
            }
        }

        private static void ResetImportCountExecute(object obj)
        {
            GlossaryEntityModel model = (GlossaryEntityModel)obj;
            model.ImportCount = 0;
        }

        public GlossaryEntityModel(Guid id)
        {
            Id = id;
            GlossaryEntries = new ObservableCollection<GlossaryResourceModel>();
        }

        public void Add(GlossaryResourceModel resource)
        {
            GlossaryEntries.Add(resource);
        }
        public void RemoveGlossaryPhrase(GlossaryResourceModel resource)
        {
            GlossaryEntries.Remove(resource);
        }
        /// <summary>
        /// Matches by Id: a known entry is replaced at the same index, which raises a Replace
        /// change so bound lists refresh that row; an unknown entry is appended and becomes the
        /// selected term.
        /// </summary>
        public void Update(GlossaryResourceModel resource)
        {
            var existing = GlossaryEntries.FirstOrDefault(m => m.Id == resource.Id);
            if (existing != null)
            {
                int index = GlossaryEntries.IndexOf(existing);
                GlossaryEntries[index] = resource;
            }
            else
            {
                GlossaryEntries.Add(resource);
                SelectedGlossaryTerm = resource;
            }
        }

        /// <summary>
        /// Clears and then refills, so listeners see one Reset followed by one Add per entry; the
        /// sequence is then enumerated a second time to set ImportCount.
        /// </summary>
        public void OverWriteGlossary(IEnumerable<GlossaryResourceModel> newGlossary)
        {
            GlossaryEntries.Clear();
            foreach (var resource in newGlossary)
            {
                GlossaryEntries.Add(resource);
            }
            ImportCount = newGlossary.Count();
        }
        public IEnumerator<GlossaryResourceModel> GetEnumerator()
        {
            return GlossaryEntries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GlossaryEntries.GetEnumerator();
        }

        /// <summary>
        /// Example: for phrases "Hz", "hz" and "HZ" the keys are "hz", "hz" and "hZ", so the first
        /// two form one group with "hz" marked not retained, "HZ" is dropped as unique, and the
        /// method returns true.
        /// </summary>
        public bool PopulateDuplicates(IEnumerable<GlossaryResourceModel> glossaryEntries)
        {
            // clear all previous information
            _discardedDuplicates.Clear();
            // Handlers on the previous duplicates are detached before the list is cleared, so old
            // entries no longer recompute this model's flag.
            foreach (var duplicate in Duplicates)
            {
                duplicate.PropertyChanged -= Duplicate_PropertyChanged;
            }
            Duplicates.Clear();
            DuplicatePhraseToResourcesMap.Clear();

            foreach (var glossaryTerm in glossaryEntries)
            {
                // Keys come from PhraseFirstCharLower, so the match is case-sensitive beyond the
                // first character.
                if (DuplicatePhraseToResourcesMap.ContainsKey(glossaryTerm.PhraseFirstCharLower))
                {
                    // Every entry after the first with the same key starts out not retained; the
                    // first keeps whatever IsRetained it already had.
                    glossaryTerm.IsRetained = false;
                    Duplicates.Add(glossaryTerm);
                    // if there are more than 2 duplicates (so far) of term, add additional resource
                    DuplicatePhraseToResourcesMap[glossaryTerm.PhraseFirstCharLower].Add(glossaryTerm);
                }
                else
                {
                    // The first entry of a key is added only tentatively; it is taken out again
                    // below if no second entry shows up.
                    Duplicates.Add(glossaryTerm);
                    //keep track of all the duplicates: if there are more than 2, they will need to be
                    // tested against all others when attempting to automatically deduplicate
                    DuplicatePhraseToResourcesMap.Add(
                        glossaryTerm.PhraseFirstCharLower,
                        new List<GlossaryResourceModel> {glossaryTerm});
                }
            }

            // remove any terms from the duplicates collection that are NOT duplicates
            var toBeRemoved = new List<string>();
            // Keys are collected first and removed in a second loop because a Dictionary cannot be
            // modified while it is being enumerated.
            foreach (var kvp in DuplicatePhraseToResourcesMap)
            {
                if (kvp.Value.Count == 1)
                {
                    toBeRemoved.Add(kvp.Key);
                }
            }

            foreach (var key in toBeRemoved)
            {
                var soleResource = DuplicatePhraseToResourcesMap[key].Single();
                DuplicatePhraseToResourcesMap.Remove(key);
                // Removes by reference, so only that one lone entry leaves Duplicates.
                Duplicates.Remove(soleResource);
            }

            // The resolver's choices are followed from here on, so the flag stays current.
            foreach (var duplicate in Duplicates)
            {
                // Subscribing only after the list is final means removed singletons are never
                // listened to.
                duplicate.PropertyChanged += Duplicate_PropertyChanged;
            }
            UpdateAllDuplicatesResolved();

            // if there are any duplicates left, we did not succeed if auto import
            return Duplicates.Count > 0;
        }

        private void Duplicate_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsRetained changes affect resolution; Phrase or Definition edits are ignored
            // here.
            if (e.PropertyName == nameof(GlossaryResourceModel.IsRetained))
            {
                UpdateAllDuplicatesResolved();
            }
        }

        /// <summary>
        /// Resolved when every duplicated phrase keeps exactly one of its entries.
        /// </summary>
        private void UpdateAllDuplicatesResolved()
        {
            // A group of three with retain flags true, false, false counts one retained and
            // passes; switching the second to true gives two and makes the flag false, and a group
            // with none retained fails as well.
            AllDuplicatesResolved = DuplicatePhraseToResourcesMap.Values.All(group => group.Count(term => term.IsRetained) == 1);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;
        private bool _allDuplicatesResolved;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public EventHandler? DuplicatesFound;

        private GlossaryResourceModel? _selectedGlossaryTerm;

        public EventHandler? GlossaryTemplateRequested;

        /// <summary>
        /// Update sets this when it appends a new entry; PropertyChanged fires only when the
        /// reference changes.
        /// </summary>
        public GlossaryResourceModel? SelectedGlossaryTerm
        {
            get { return _selectedGlossaryTerm; }
            set
            {
                if (_selectedGlossaryTerm != value)
                {
                    _selectedGlossaryTerm = value;
                    NotifyPropertyChanged();
                }
            }
        }

    }

    public sealed class GlossaryResourceModel : INotifyPropertyChanged
    {
        private string _phrase = "";
        private string _definition = "";
        private bool _isRetained = true;

        /// <summary>
        /// Splitting with a null separator breaks on any whitespace and drops empty pieces, so "
        /// big\t red  " becomes "big red", and null becomes an empty string.
        /// </summary>
        private static string NormalizeWhitespace(string? value)
            => value is null ? "" : String.Join(" ", value.Split((char[]?) null, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// The setter normalizes whitespace and also announces PhraseFirstCharLower, since that
        /// value is derived from the phrase.
        /// </summary>
        public string Phrase
        {
            get => _phrase;
            set
            {
                string newVal = NormalizeWhitespace(value);
                if (_phrase != newVal)
                {
                    _phrase = newVal;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(PhraseFirstCharLower));
                }
            }
        }

        /// <summary>
        /// Lowercases only the first character after normalizing: "Hz" gives "hz", "HZ" gives "hZ",
        /// and empty or whitespace-only input gives "".
        /// </summary>
        internal static string MakeComparisonKey(string? value)
        {
            string newVal = NormalizeWhitespace(value);
            if (newVal.Length <= 0)
            {
                return "";
            }
            else
            {
                return Char.ToLowerInvariant(newVal[0]) + newVal.Substring(1);
            }
        }
        /// <summary>
        /// Stored exactly as given, without the whitespace normalization that Phrase applies.
        /// </summary>
        public string Definition
        {
            get => _definition;
            set
            {
                if (_definition != value)
                {
                    _definition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        // If a duplicate is to not be exported out, we keep the reference but need to track that info
        public bool IsRetained
        {
            get { return _isRetained; }
            set
            {
                // Starts true; PopulateDuplicates clears it on later members of a duplicate group,
                // and the glossary listens for this notification while the entry is in its
                // Duplicates list.
                if (_isRetained != value)
                {
                    _isRetained = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Useful for improving glossary ordering philosophy from:
        ///     all upper case, all lower case, all upper + first char lower
        ///         help: a, value: b
        ///         HZ: c,        help: hz,        Hz: d
        ///         Hz: e
        /// to
        ///     all lower + first char upper
        ///         Hz: e,           Hz: d,        HZ: c
        ///         help: a,        help: hz,
        ///         value: b
        /// </summary>
        public string PhraseFirstCharLower
        {
            get
            {
                // Computed on every read and never cached, so it always matches the current
                // phrase.
                return MakeComparisonKey(_phrase);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The assignment goes through the Phrase setter, so the stored phrase is already
        /// normalized.
        /// </summary>
        public GlossaryResourceModel(Guid id, string phrase, string definition)
        {
            Id = id;
            Phrase = phrase;
            Definition = definition;
        }
        /// <summary>
        /// The initializer runs before any constructor body, so the id-taking constructor overrides
        /// it and only the parameterless constructor keeps this new random value.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        #endregion

        /// <summary>
        /// Phrase and definition stay empty strings and IsRetained stays true.
        /// </summary>
        public GlossaryResourceModel() { }

    }
}
