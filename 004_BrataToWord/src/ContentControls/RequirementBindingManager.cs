/*
 * Keeps a map from content-control ID to WordRequirementBinding in step with the requirement
 * controls the tracker reports, and passes those changes on through its own add and delete events.
 * Adding goes through the tracker inside one Word undo scope, and the bindings are then looked up
 * by the IDs it returns, so the tracker's add event must already have filled the map by that
 * point. Removing takes the bindings out of the map and raises the delete event before the
 * controls are deleted. The background-colouring setting is watched, so existing marks are
 * coloured or cleared when it changes, without altering the document's saved state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Analysis;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Controls;
using BrataTo.Word.BrataToDocument;
using BrataTo.Word.Properties;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.RequirementMarking.Options;
using RichTextContentControl = Microsoft.Office.Tools.Word.RichTextContentControl;

namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// Binds the requirement content controls of one document to requirements: one
    /// <see cref="WordRequirementBinding"/> per requirement control the tracker reports, with the
    /// visible-ID control joined to its requirement. Adds and removes marks as one undo step each,
    /// colours the marks while background colouring is on, and adds the template placeholder and
    /// phrase-instance controls.
    /// </summary>
    internal sealed class RequirementBindingManager : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementBindingManager));

        private readonly Microsoft.Office.Tools.Word.Document _hostDocument;
        private readonly Document _document;
        private readonly RequirementControlTracker _tracker;
        private readonly PerDocumentSettingsModel _settings;
        /// <summary>
        /// Keyed by the requirement control's ID. It holds only requirement-tagged controls; a
        /// visible-ID control is never a key here and is attached to its binding instead.
        /// </summary>
        private readonly Dictionary<string, WordRequirementBinding> _bindings = new Dictionary<string, WordRequirementBinding>();
        /// <summary>
        /// Makes Dispose run its body only once.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Raised only with a non-empty list of newly bound requirements, after any background
        /// colouring has been applied to them.
        /// </summary>
        public event Action<IReadOnlyList<WordRequirementBinding>, AddEventReason> RequirementBindingAfterAdd;
        /// <summary>
        /// Raised with a non-empty list, either from RemoveMarks before its controls are deleted,
        /// or when the tracker reports deleted IDs that were still bound.
        /// </summary>
        public event Action<IReadOnlyList<WordRequirementBinding>, DeleteEventReason> RequirementBindingAfterDelete;

        /// <summary>
        /// The constructor subscribes to the tracker and the settings right away, so controls bound
        /// later through BindExistingControls reach the handlers; Dispose removes these
        /// subscriptions.
        /// </summary>
        public RequirementBindingManager(Microsoft.Office.Tools.Word.Document hostDocument, RequirementControlTracker tracker, PerDocumentSettingsModel settings)
        {
            _hostDocument = hostDocument ?? throw new ArgumentNullException(nameof(hostDocument));
            _document = hostDocument.InnerObject;
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            _tracker.ControlsAdded += Tracker_ControlsAdded;
            _tracker.ControlsDeleted += Tracker_ControlsDeleted;
            _settings.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>Binds the add-in's controls already in the document (raises the Loading add).</summary>
        public void BindExistingControls()
        {
            // Controls found here reach Tracker_ControlsAdded through the tracker's add event.
            _tracker.BindExistingContentControls();
        }

        /// <summary>
        /// Marks each range as a requirement, all in one undo step. With warnIfIffy the user is
        /// told why nothing was marked instead of an exception.
        /// </summary>
        /// <returns>The bindings of the new requirements.</returns>
        public IReadOnlyList<WordRequirementBinding> AddRequirements(IReadOnlyList<RequirementRanges> ranges, bool warnIfIffy, ContentControlType type = null)
        {
            // A null list is an error, but an empty list returns an empty result without touching
            // the document.
            if (ranges == null) throw new ArgumentNullException(nameof(ranges));
            if (ranges.Count == 0)
                return Array.Empty<WordRequirementBinding>();

            // The limit counts the requirements already bound plus the new ones. For example, with
            // 995 bound, a limit of 1000 and 6 ranges, 1001 exceeds 1000, so nothing is marked,
            // not even the first five.
            int limit = WordSystemSettings.Default.RequirementCountLimit;
            if (_bindings.Count + ranges.Count > limit)
            {
                _logger.Warn($"Requirement count limit {limit} reached.");
                if (warnIfIffy)
                    QvsMessageDialog.ShowWarningDialog(Resources.RequirementLimitTitle, Resources.RequirementLimitMessage);
                return Array.Empty<WordRequirementBinding>();
            }

            try
            {
                IReadOnlyList<string> ids;
                // The undo scope groups all of the tracker's control additions into one Word undo
                // entry, and it closes before the bindings are read.
                using (new WordUndoScope(_document.Application, Resources.BrataTo))
                {
                    // Without a type, the ranges become AutoIdRequirement controls; AutoFinder
                    // passes FoundRequirement instead.
                    ids = _tracker.AddControls(ranges, (type ?? ContentControlType.AutoIdRequirement).Tag);
                }
                // The bindings were created by Tracker_ControlsAdded during AddControls. IDs with
                // no binding are dropped, and the result follows the order of the returned IDs.
                return ids.Where(_bindings.ContainsKey).Select(id => _bindings[id]).ToList();
            }
            catch (AddRequirementException ex) when (warnIfIffy)
            {
                // An AddRequirementException becomes an error dialog and an empty result only when
                // warnIfIffy is set; otherwise it propagates to the caller.
                QvsMessageDialog.ShowErrorDialog(ex.Message, Resources.BrataTo);
                return Array.Empty<WordRequirementBinding>();
            }
        }

        /// <summary>
        /// Removes the marks of the requirements (their visible-ID controls too), keeping the
        /// text, in one undo step.
        /// </summary>
        public void RemoveMarks(IEnumerable<string> requirementIds)
        {
            // With track changes on, removal stops before anything is touched.
            if (_document.TrackRevisions)
                throw new RemoveRequirementException(RemoveRequirementResult.TrackChanges.Message);

            // Null, unknown and repeated IDs are dropped, so a list containing only such IDs is a
            // no-op.
            var removed = requirementIds.Where(id => id != null && _bindings.ContainsKey(id)).Distinct().Select(id => _bindings[id]).ToList();
            if (removed.Count == 0)
                return;

            // Listeners learn of the removal while the controls still exist.
            foreach (var binding in removed)
                _bindings.Remove(binding.Id);
            // The bindings are already out of the map at this point, so if the tracker later
            // reports these IDs as deleted, Tracker_ControlsDeleted finds nothing and raises no
            // second event.
            RequirementBindingAfterDelete?.Invoke(removed, DeleteEventReason.ContentControlBeingDeleted);

            using (new WordUndoScope(_document.Application, Resources.BrataToRemoveMarks))
            {
                foreach (var binding in removed)
                {
                    // While colouring is on, the mark's shading is reset to automatic so the text
                    // that stays behind is not left coloured.
                    if (_settings.BackgroundColorEnabled)
                        ContentControlUtil.SetRangeBackgroundColor(binding.Range, WdColor.wdColorAutomatic);
                    // The visible-ID control is deleted together with the text control; when there
                    // is none, the null entry matches no control.
                    var ids = new[] { binding.Id, binding.VisibleIdControl?.ID };
                    // The matches are collected into a list before deleting, because the live
                    // collection shrinks as controls go. Delete(false) removes the control but
                    // keeps its contents.
                    foreach (var control in _document.ContentControls.Cast<ContentControl>().Where(c => ids.Contains(c.ID)).ToList())
                        control.Delete(false);
                    // Disposing unhooks the binding's control and requirement events.
                    binding.Dispose();
                }
            }
        }

        /// <summary>Adds a template placeholder control over each span (offsets from the range start).</summary>
        public void AddPlaceholderContentControls(Range range, IReadOnlyList<Span> positions)
        {
            // Placeholders are tagged but get no background colour.
            AddControls(range, positions, ContentControlType.TemplatePlaceholder.Tag, null);
        }

        /// <summary>Adds a phrase-instance control over each span, shaded in the colour.</summary>
        public void AddPhraseInstanceContentControls(Range range, IReadOnlyList<Span> spans, WdColor color)
        {
            AddControls(range, spans, ContentControlType.PhraseInstance.Tag, color);
        }

        public void RemoveHighlightedTermContentControls() => DeleteControlsTagged(ContentControlType.PhraseInstance.Tag);

        public void ClearTemplateContentControls() => DeleteControlsTagged(ContentControlType.TemplatePlaceholder.Tag);

        /// <summary>
        /// Span offsets are relative to range.Start. For example, with a range starting at 100 and
        /// a span from 5 to 12, the control covers document positions 105 to 112. A colour is
        /// applied only when one is given.
        /// </summary>
        private void AddControls(Range range, IReadOnlyList<Span> spans, string tag, WdColor? color)
        {
            int start = range.Start;
            foreach (var span in spans)
            {
                var spanRange = _document.Range(start + span.Start, start + span.End);
                var control = _document.ContentControls.Add(WdContentControlType.wdContentControlRichText, spanRange);
                control.Tag = tag;
                if (color.HasValue)
                    ContentControlUtil.SetContentControlBackgroundColor(control, color.Value);
            }
        }

        /// <summary>
        /// Removes every control whose tag matches exactly, leaving its text in place.
        /// </summary>
        private void DeleteControlsTagged(string tag)
        {
            // The controls are collected first: deleting while enumerating the live collection
            // would skip some.
            foreach (var control in _document.ContentControls.Cast<ContentControl>().Where(c => c.Tag == tag).ToList())
                control.Delete(false);
        }

        /// <summary>
        /// Works in two passes: first it binds new requirement controls that are not yet in the
        /// map, then it attaches the visible-ID controls. Because of this order, a visible-ID
        /// control finds its requirement even when it comes earlier in the same list.
        /// </summary>
        private void Tracker_ControlsAdded(object sender, AddControlEventArgs e)
        {
            var added = new List<WordRequirementBinding>();
            foreach (var control in e.Controls.Where(c => ContentControlType.IsRequirement(c.Tag) && !_bindings.ContainsKey(c.ID)))
            {
                var binding = new WordRequirementBinding(control);
                _bindings.Add(binding.Id, binding);
                added.Add(binding);
            }
            foreach (var control in e.Controls.Where(c => ContentControlType.IsVisibleId(c.Tag)))
            {
                // The visible-ID tag carries the text control's ID. An unknown ID leaves the
                // control unattached, and a binding made in an earlier event can also receive its
                // visible-ID control here; ForceUpdate then rereads the displayed ID.
                if (_bindings.TryGetValue(ContentControlType.TextIdFromVisibleIdControl(control.Tag), out var binding))
                {
                    binding.VisibleIdControl = control;
                    binding.ForceUpdate();
                }
            }

            // Only the newly bound requirements are coloured here; the others were coloured when
            // they were bound or when the setting was turned on.
            if (_settings.BackgroundColorEnabled)
                SetBackground(added, true);

            if (added.Count > 0)
                RequirementBindingAfterAdd?.Invoke(added, e.Reason);
        }

        /// <summary>
        /// Only IDs still in the map count, so each binding is disposed and reported once.
        /// </summary>
        private void Tracker_ControlsDeleted(object sender, DeleteControlEventArgs e)
        {
            var removed = new List<WordRequirementBinding>();
            foreach (var id in e.Ids)
            {
                if (_bindings.TryGetValue(id, out var binding))
                {
                    _bindings.Remove(id);
                    binding.Dispose();
                    removed.Add(binding);
                }
            }
            if (removed.Count > 0)
                RequirementBindingAfterDelete?.Invoke(removed, e.Reason);
        }

        /// <summary>
        /// Recolours or clears every bound requirement when BackgroundColorEnabled changes; other
        /// properties are ignored.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PerDocumentSettingsModel.BackgroundColorEnabled))
                SetBackground(_bindings.Values.ToList(), _settings.BackgroundColorEnabled);
        }

        /// <summary>Colours the requirements' text, or takes the colour off; the save state is kept.</summary>
        private void SetBackground(IReadOnlyList<WordRequirementBinding> bindings, bool enabled)
        {
            // Saved is read before the colouring and restored afterwards, so colouring alone does
            // not make the document appear changed.
            bool saved = _hostDocument.Saved;
            foreach (var binding in bindings)
            {
                // Each requirement tag has its own colour; a tag that is no longer a requirement
                // tag falls back to the AutoIdRequirement colour.
                var type = ContentControlType.RequirementTypeOf(binding.Control.Tag) ?? ContentControlType.AutoIdRequirement;
                ContentControlUtil.SetRangeBackgroundColor(binding.Range, enabled ? type.Color : WdColor.wdColorAutomatic);
            }
            _hostDocument.Saved = saved;
        }

        /// <summary>
        /// Runs once. It unhooks from the tracker and the settings, then disposes every binding
        /// without raising delete events.
        /// </summary>
        public void Dispose()
        {
            if (_disposedValue)
                return;
            _disposedValue = true;
            _tracker.ControlsAdded -= Tracker_ControlsAdded;
            _tracker.ControlsDeleted -= Tracker_ControlsDeleted;
            _settings.PropertyChanged -= Settings_PropertyChanged;
            foreach (var binding in _bindings.Values)
                binding.Dispose();
            _bindings.Clear();
        }
    }
}
