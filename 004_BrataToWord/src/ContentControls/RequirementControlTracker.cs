using log4net;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using BrataTo.Common;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Word.RequirementMarking.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using Document = Microsoft.Office.Interop.Word.Document;

namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// Keeps track of Content Controls for Requirements that are in the document.
    /// Allows for deferred processing of Content Control changes.
    /// Allows for delayed generation of requirement IDs.
    /// </summary>
    internal sealed partial class RequirementControlTracker : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementControlTracker));

        private const string REQ_ID_PREFIX = "BrataTo-REQ-";

        private readonly Document _document;
        private bool _eventProcessingPosted = false;

        private bool _initBinding;
        private HashSet<string> _existingIds;

        private readonly Dictionary<string, DeleteEventReason> _toRemove;

        public event EventHandler<AddControlEventArgs> ControlsAdded;
        public event EventHandler<DeleteControlEventArgs> ControlsDeleted;

        public event EventHandler<RichTextContentControl> ControlEntered;
        public event EventHandler<RichTextContentControl> ControlExiting;

        /// <summary>
        /// Add an existing ID to the list. This will help prevent the generation of duplicated IDs.
        /// For example, when the user manually changes the requirement ID to something else.
        /// </summary>
        public void TrackUserGeneratedId(string id)
        {
            _existingIds.Add(id);
        }

        /// <summary>
        /// Generate a new ID.
        /// This increments / saves the requirement ID document property in Word
        /// </summary>
        internal string GenerateReqId()
        {
            string newId;
            // Counter values already taken by user-edited IDs are skipped; each skipped value
            // still advances the stored counter. With a counter at 7 and "BrataTo-REQ-0008" in
            // use, the result is "BrataTo-REQ-0009".
            do
            {
                // "D4" pads to at least four digits, so 12 gives "BrataTo-REQ-0012"; values from
                // 10000 up simply grow longer.
                newId = REQ_ID_PREFIX + RequirementIdCounter.GetNext(_document.CustomDocumentProperties).ToString("D4");
            } while (_existingIds.Contains(newId));
            return newId;
        }

        internal void ResetReqIdCounter()
        {
            RequirementIdCounter.Reset(_document.CustomDocumentProperties);
        }

        public IReadOnlyList<RichTextContentControl> BindExistingContentControls()
        {
            if (!_initBinding)
            {
                var contentControls = _document.ContentControls.Cast<ContentControl>()
                    .Where(control => ContentControlType.IsUsedControl(control.Tag)) // filter based on tag
                    .Select(UpgradeAndBindToRichText)
                    .ToList();
                // The flag is set before upgrading, so a later call returns the active controls
                // instead of binding the same controls twice, which would throw on the duplicate
                // dictionary keys.
                _initBinding = true;
                UpgradeLegacyControls(contentControls);
                if (contentControls.Count > 0)
                {
                    ControlsAdded?.Invoke(this, new AddControlEventArgs(contentControls, AddEventReason.Loading));
                }
                return contentControls;
            }
            else
            {
                // After the first binding this raises no Loading event and returns a snapshot of
                // the currently active controls.
                return _activeControls.Values.ToArray();
            }
        }

        public void UpgradeLegacyControls(List<RichTextContentControl> contentControls)
        {
            foreach (var m in contentControls)
            {
                // Legacy controls are switched to the auto-ID tag and given a freshly generated ID
                // as their title.
                if (m.Tag == ContentControlType.LegacyRequirement.Tag)
                {
                    m.Tag = ContentControlType.AutoIdRequirement.Tag;
                    m.Title = GenerateReqId();
                }
            }
        }

        /// <summary>
        /// Adds content controls at the ranges, setting the specified tags.
        /// </summary>
        /// <param name="ranges">The ranges to add. Must be in a valid start end order</param>
        /// <param name="tag">The tag to use</param>
        /// <returns>The IDs of the created controls</returns>
        public IReadOnlyList<string> AddControls(IReadOnlyList<RequirementRanges> ranges, string tag)
        {
            // All requirement controls are created before any ID control, so the ID controls below
            // can reference the requirement control's ID.
            var cc = ranges.Select(m => (m.IdRange, CreateContentControl(m.TextRange, tag))).ToArray();

            foreach (var m in cc)
            {
                if (m.IdRange == null) // if using no-ID markup style
                {
                    if (ContentControlType.IsRequirement(m.Item2.Tag))
                    {
                        var reqId = GenerateReqId();
                        m.Item2.Title = reqId;
                    }
                }
                else
                {
                    // With an ID range, the visible ID text lives in its own control and the
                    // requirement control only gets the legacy title.
                    m.Item2.Title = ContentControlResources.LegacyRequirementTitle;
                }
            }

            // ID controls come first in the result, followed by every requirement control; the
            // returned IDs cover only the requirement controls.
            var result = cc.Where(m => m.IdRange != null).Select(m => CreateContentControl(m.IdRange, ContentControlType.VisibleIdTagForId(m.Item2.ID))) // that have an ID range, add ID control
                .Concat(cc.Select(m => m.Item2)) // and the actual requirement content control
                .Select(UpgradeAndBindToRichText).
                ToList();

            if (result.Count > 0)
            {
                ControlsAdded?.Invoke(this, new AddControlEventArgs(result, AddEventReason.UserRequest));
            }

            return cc.Select(n => n.Item2.ID).ToArray();
        }

        private void Document_ContentControlAfterAdd(ContentControl newContentControl, bool inUndoRedo)
        {
            // Undo and redo are handled by the host control Added and Deleting events instead, so
            // they are not queued twice.
            if (inUndoRedo)
                return;

            // Controls created by this class are already tracked when Word raises this event, so
            // only pasted or otherwise foreign controls are bound here.
            if (!_trackedControls.ContainsKey(newContentControl.ID) && ContentControlType.IsUsedControl(newContentControl.Tag))
            {
                var control = UpgradeAndBindToRichText(newContentControl);
                QueueAddEvent(control, AddEventReason.PasteInWord);
            }
        }

        private void HostControl_Entering(object sender, ContentControlEnteringEventArgs e)
        {
            var hostControl = (RichTextContentControl)sender;
            ControlEntered?.Invoke(this, hostControl);
        }

        private void HostControl_Exiting(object sender, ContentControlExitingEventArgs e)
        {
            var hostControl = (RichTextContentControl)sender;
            ControlExiting?.Invoke(this, hostControl);
        }

        private void HostControl_Added(object sender, ContentControlAddedEventArgs e)
        {
            var hostControl = (RichTextContentControl)sender;
            // Added fires when undo or redo restores a control that was deleted while bound; any
            // control that is still active is treated as an error.
            if (!_activeControls.ContainsKey(hostControl.ID))
            {
                _activeControls.Add(hostControl.ID, hostControl);
                QueueAddEvent(hostControl, AddEventReason.UndoRedoInWord);
            }
            else
            {
                if (_trackedControls.ContainsKey(hostControl.ID))
                    throw new InvalidOperationException("Attempt to add already added control.");
                else
                    throw new InvalidOperationException("Attempt to readd untracked control.");
            }
        }

        private void HostControl_Deleting(object sender, ContentControlDeletingEventArgs e)
        {
            var hostControl = (RichTextContentControl)sender;
            // Only active controls are removed; a delete of a control that is not active throws,
            // with the message telling apart tracked from untracked controls.
            if (_activeControls.Remove(hostControl.ID))
            {
                QueueRemoveEvent(hostControl.ID, e.InUndoRedo ? DeleteEventReason.UndoRedoInWord : DeleteEventReason.UserDelete);
            }
            else
            {
                if (_trackedControls.ContainsKey(hostControl.ID))
                    throw new InvalidOperationException("Attempt to delete control that is not active.");
                else
                    throw new InvalidOperationException("Attempt to delete control that is not tracked.");
            }
        }

        private void QueueAddEvent(RichTextContentControl control, AddEventReason reason)
        {
            var id = control.ID;
            // An add that cancels a still-queued remove for the same ID drops both, so a delete
            // followed by an undo within one batch raises no event.
            if (!_toRemove.Remove(id))
            {
                _toAdd.Add(id, (control, reason));
                PostEventProcesingIfRequired();
            }
        }

        private void QueueRemoveEvent(string id, DeleteEventReason reason)
        {
            // Likewise a remove that cancels a still-queued add drops both, so a control added and
            // deleted before processing is never reported.
            if (!_toAdd.Remove(id))
            {
                _toRemove.Add(id, reason);
                PostEventProcesingIfRequired();
            }
        }

        private void PostEventProcesingIfRequired()
        {
            // Only one processing pass is posted per batch; the flag is cleared in
            // ProcessDeferredEvents before handlers run.
            if (!_eventProcessingPosted)
            {
                _eventProcessingPosted = true;
                GlobalSyncContext.Post(ProcessDeferredEvents);
            }
        }

        private void ProcessDeferredEvents()
        {
            // copy these so that we can reset before calling any event handlers.
            var added = _toAdd.Values.ToList();
            // The queues are copied and cleared before any handler runs, so handlers that add or
            // delete controls queue into a fresh batch and post a new pass.
            var removed = _toRemove.Select(n => (n.Key, n.Value)).ToList();

            _toAdd.Clear();
            _toRemove.Clear();
            _eventProcessingPosted = false;

            // Deletes are raised before adds, one event per reason, so listeners see stale IDs
            // gone before new ones arrive.
            if (ControlsDeleted != null)
            {
                foreach (var m in removed.GroupBy(x => x.Value, y => y.Key))
                {
                    ControlsDeleted.Invoke(this, new DeleteControlEventArgs(m.ToList(), m.Key));
                }
            }

            if (ControlsAdded != null)
            {
                foreach (var m in added.GroupBy(x => x.Item2, y => y.Item1))
                {
                    ControlsAdded.Invoke(this, new AddControlEventArgs(m.ToList(), m.Key));
                }
            }
        }

        private void HostControl_Disposed(object sender, EventArgs e)
        {
            var hostControl = (RichTextContentControl)sender;
            // Once the host control is disposed it is dropped from tracking and its handlers are
            // detached.
            if (_trackedControls.ContainsKey(hostControl.ID))
            {
                UnbindRichText(hostControl);
            }
        }

        private RichTextContentControl UpgradeAndBindToRichText(ContentControl contentControl)
        {
            var contentControlId = contentControl.ID;
            // An existing host control in the collection is reused, since adding a second one with
            // the same name would fail.
            RichTextContentControl hostControl = _controls.Contains(contentControlId) ?
                (RichTextContentControl)_controls[contentControlId] :
                _controls.AddRichTextContentControl(contentControl, contentControlId);

            // Add throws if the ID is already tracked, so a control must be unbound before it can
            // be bound again.
            _trackedControls.Add(contentControlId, hostControl);

            hostControl.Added += HostControl_Added;
            hostControl.Deleting += HostControl_Deleting;
            hostControl.Disposed += HostControl_Disposed;
            hostControl.Entering += HostControl_Entering;
            hostControl.Exiting += HostControl_Exiting;

            _activeControls.Add(hostControl.ID, hostControl);

            return hostControl;
        }

        private void UnbindRichText(RichTextContentControl hostControl)
        {
            // UnbindRichText does nothing for controls that are not tracked; the Disposed handler
            // removes the ID first, so it only detaches there if the ID was tracked twice.
            if (_trackedControls.Remove(hostControl.ID))
            {
                _activeControls.Remove(hostControl.ID);

                hostControl.Added -= HostControl_Added;
                hostControl.Deleting -= HostControl_Deleting;
                hostControl.Disposed -= HostControl_Disposed;
                hostControl.Entering -= HostControl_Entering;
                hostControl.Exiting -= HostControl_Exiting;
            }
        }

        private ContentControl CreateContentControl(Microsoft.Office.Interop.Word.Range range, string tag)
        {
            // Only the main text story is accepted, so controls in headers, footers or notes are
            // rejected with an AddRequirementException.
            if (WdStoryType.wdMainTextStory != range.StoryType)
            {
                _logger.Error("Attempt to add content control outside of main text.");
                throw new AddRequirementException(AddContentControlResult.NotInMainTextBody.Message);
            }

            var ccs = _document.ContentControls;

            try
            {
                var newControl = ccs.Add(WdContentControlType.wdContentControlRichText, range);
                newControl.Tag = tag;
                // The bounding box appearance is set only on Office 2013 or later.
                if (VersionGetter.Instance.IsVersionAtLeast(OfficeVersion.Office2013))
                    newControl.Appearance = WdContentControlAppearance.wdContentControlBoundingBox;
                return newControl;
            }
            finally
            {
                // The ContentControls collection is released even when Add throws; the new control
                // itself is returned to the caller unreleased.
                ComUtils.ReleaseComObjects(ccs);
            }
        }


        /// <summary>
        /// Gets the content control that has been created and is attached to the document.
        /// Returns null if the content control has not been created. 
        /// </summary>
        /// <param name="controlId">The ID of the control, not the title of the control.</param>
        /// <returns>The RichTextContentControl hosting the ContentControl</returns>
        public RichTextContentControl GetContentControlById(string controlId)
        {
            if (string.IsNullOrEmpty(controlId))
                return null;

            // are we tracking the id?
            if (_activeControls.TryGetValue(controlId, out RichTextContentControl result))
                return result;

            // haven't started tracking yet
            if (_trackedControls.TryGetValue(controlId, out result))
                return result;

            return null;
        }
    }
}
