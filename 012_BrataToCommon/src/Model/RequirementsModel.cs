/*
 * Keeps the document's bindings in a dictionary keyed by office id, which the document's
 * ContentAdded and ContentRemoved events fill and empty. While a binding is held, the model
 * listens to its requirement's PropertyChanged and turns those changes into Updated and Edited
 * events. Added and Removed carry only the bindings that actually entered or left the dictionary,
 * with the undo/redo flag the document reported. The dictionary has no order; reads sort by
 * SortPriority when called. Dispose unhooks the model from the document and from every held
 * requirement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrataTo.Analysis;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Events;

namespace BrataTo.Common.Model
{
    /// <summary>
    /// The requirements of one document over the add-in's own bindings. It follows the marks the
    /// document reports as added or removed and the requirement changes of each binding.
    /// </summary>
    public sealed class RequirementsModel<TBinding> : IRequirementsModel, IDisposable
        where TBinding : DocumentRequirement
    {
        private readonly QVSDocument _document;
        /// <summary>
        /// Keyed by DocumentRequirement.Id; a binding is in here exactly while its requirement's
        /// PropertyChanged is hooked to this model.
        /// </summary>
        private readonly Dictionary<string, TBinding> _bindings = new Dictionary<string, TBinding>();
        private bool _disposed;

        public event EventHandler<DocumentRequirementEventArgs> Added;
        public event EventHandler<DocumentRequirementEventArgs> Removed;
        public event EventHandler<DocumentRequirementEventArgs> Updated;
        public event EventHandler<DocumentRequirementEventArgs> Edited;

        public RequirementsModel(QVSDocument document)
        {
            // Only marks the document reports after construction reach the dictionary; the
            // constructor reads none in.
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _document.ContentAdded += Document_ContentAdded;
            _document.ContentRemoved += Document_ContentRemoved;
        }

        public int Count => _bindings.Count;

        /// <summary>
        /// Counted on each read by walking every binding, so it follows IncludeInAnalysis changes
        /// without separate bookkeeping.
        /// </summary>
        public int IncludedCount => _bindings.Values.Count(b => b.IncludeInAnalysis);

        public bool HasRequirements() => _bindings.Count > 0;

        /// <summary>In document order.</summary>
        public IReadOnlyList<TBinding> GetAllRequirements()
        {
            // Builds a new list on each call and sorts it through CompareTo, which orders by
            // ascending SortPriority: priorities 30, 10, 20 come back as 10, 20, 30. List.Sort is
            // not stable, so bindings with equal priorities have no fixed order.
            var all = _bindings.Values.ToList();
            all.Sort((a, b) => a.CompareTo(b));
            return all;
        }

        /// <summary>
        /// The predicate sees the bindings in document order, so the filtered list keeps that
        /// order.
        /// </summary>
        public IReadOnlyList<DocumentRequirement> GetRequirementsOfType(Func<DocumentRequirement, bool> predicate)
            => GetAllRequirements().Where(predicate).ToList();

        public TBinding GetRequirement(string officeId)
        {
            if (officeId == null) return null;
            _bindings.TryGetValue(officeId, out var binding);
            return binding;
        }

        /// <summary>
        /// Walks every binding in turn and returns null when no binding has that analysis key.
        /// </summary>
        public Requirement GetRequirementByGuid(Guid analysisId)
            => _bindings.Values.FirstOrDefault(b => b.AnalysisId == analysisId)?.Requirement;

        IReadOnlyList<DocumentRequirement> IRequirementsModel.GetAllRequirements() => GetAllRequirements();

        DocumentRequirement IRequirementsModel.GetRequirement(string officeId) => GetRequirement(officeId);

        private void Document_ContentAdded(IReadOnlyList<DocumentRequirement> requirements, bool isUndoRedo)
        {
            var added = new List<DocumentRequirement>();
            // OfType skips null entries and any reported requirement that is not this model's
            // binding type.
            foreach (var binding in requirements.OfType<TBinding>())
            {
                // A binding already held (the same mark reported twice) is not added again.
                if (binding.Id == null || _bindings.ContainsKey(binding.Id)) continue;
                // The requirement is hooked right after the dictionary add, so each held binding
                // is subscribed exactly once.
                _bindings.Add(binding.Id, binding);
                binding.Requirement.PropertyChanged += Requirement_PropertyChanged;
                added.Add(binding);
            }

            // An empty batch raises nothing, as when every reported mark was already held.
            if (added.Count > 0)
                Added?.Invoke(this, new DocumentRequirementEventArgs(added, isUndoRedo));
        }

        private void Document_ContentRemoved(IReadOnlyList<string> ids, bool isUndoRedo)
        {
            var removed = new List<DocumentRequirement>();
            foreach (var id in ids)
            {
                // Null or unknown ids are skipped, so reporting the same removal twice raises
                // Removed only the first time.
                if (id == null || !_bindings.TryGetValue(id, out var binding)) continue;
                _bindings.Remove(id);
                // Unhooked so that later changes to a removed requirement raise no Updated for a
                // binding the model no longer holds.
                binding.Requirement.PropertyChanged -= Requirement_PropertyChanged;
                removed.Add(binding);
            }

            if (removed.Count > 0)
                Removed?.Invoke(this, new DocumentRequirementEventArgs(removed, isUndoRedo));
        }

        private void Requirement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Requirement compares by value, so its binding is found by reference.
            var binding = _bindings.Values.FirstOrDefault(b => ReferenceEquals(b.Requirement, sender));
            // A sender whose binding is no longer held raises nothing.
            if (binding == null) return;

            var changed = new DocumentRequirement[] { binding };
            // A FullText change raises Updated and then Edited; a DisplayId or IncludeInAnalysis
            // change raises only Updated; any other property raises nothing.
            switch (e.PropertyName)
            {
                case nameof(Requirement.FullText):
                    Updated?.Invoke(this, new DocumentRequirementEventArgs(changed));
                    Edited?.Invoke(this, new DocumentRequirementEventArgs(changed));
                    break;
                case nameof(Requirement.DisplayId):
                case nameof(Requirement.IncludeInAnalysis):
                    Updated?.Invoke(this, new DocumentRequirementEventArgs(changed));
                    break;
            }
        }

        public void Dispose()
        {
            // Repeated calls return at once.
            if (_disposed) return;
            _disposed = true;
            _document.ContentAdded -= Document_ContentAdded;
            _document.ContentRemoved -= Document_ContentRemoved;
            // The bindings stay in the dictionary, so reads still answer after Dispose but no
            // longer follow the document.
            foreach (var binding in _bindings.Values)
                binding.Requirement.PropertyChanged -= Requirement_PropertyChanged;
        }
    }
}
