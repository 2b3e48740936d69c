using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using BrataTo.Analysis;
using BrataTo.Common.Debugging;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Utils;
using log4net;
using System;
using BrataTo.Common.Model;
using BrataTo.Core;
using BrataTo.Word.RequirementMarking;

namespace BrataTo.Word.ContentControls
{
  /// <summary>
  /// Tracks which content control contains the current selection in the Word document.
  /// </summary>
  internal sealed partial class WordSelectionProvider : IRequirementSelectionProvider, IRequirementTextReplacer, IDisposable
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementBindingManager));

    private readonly Window _window;
    private readonly RequirementControlTracker _tracker;
    private bool _disposedValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="WordSelectionProvider"/> class.
    /// </summary>
    /// <param name="window">Word window object.</param>
    /// <param name="tracker">Word content controls tracker.</param>
    /// <param name="requirementsModel">Requirements model to access bindings.</param>
    public WordSelectionProvider(Window window, RequirementControlTracker tracker, RequirementsModel<WordRequirementBinding> requirementsModel)
    {
      _window = window ?? throw new ArgumentNullException(nameof(window));
      _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
      _requirementsModel = requirementsModel ?? throw new ArgumentNullException(nameof(requirementsModel));

      _tracker.ControlEntered += RequirementControlTracker_ControlEntered;
      _tracker.ControlExiting += RequirementControlTracker_ControlExiting;
    }

    /// <summary>
    /// Null while the cursor is outside any requirement control. LastSelection keeps the last
    /// requirement after the cursor leaves.
    /// </summary>
    public Requirement Selection => _selection?.Requirement;

    public Requirement LastSelection => _lastSelection?.Requirement;

    public event EventHandler<Requirement> SelectionChanged;

    private void RequirementControlTracker_ControlEntered(object sender, RichTextContentControl e)
    {
      // Do not pay attention to events coming from controls in dialog boxes
      if (!_window.Active)
        return;

      GlobalSyncContext.EnsureContext();
      try
      {
        // Fetch requirement using currently active content control
        var id = e.Tag;
        // A visible-id control carries the id of its text control in its tag. Any other control is
        // looked up by its own ID.
        var idTagForRequirement = ContentControlType.IsVisibleId(id) ? 
          ContentControlType.TextIdFromVisibleIdControl(id) : 
          e.ID;

        var requirement = _requirementsModel.GetRequirement(idTagForRequirement);
        // Controls with no bound requirement leave the selection unchanged and raise no event.
        if (requirement == null)
          return;

        _lastSelection = _selection = requirement;

        SelectionChanged?.Invoke(this, _selection?.Requirement);
      }
      catch (Exception ex)
      {
        DebugHelper.HandleUnknownException(ex, _logger, nameof(RequirementControlTracker_ControlEntered));
      }
    }

    private void RequirementControlTracker_ControlExiting(object sender, RichTextContentControl e)
    {
      // The same inactive-window guard as on entry, so closing a dialog does not clear the
      // selection.
      if (!_window.Active)
        return;

      _selection = null;
    }

    /// <summary>
    /// Unknown ids do nothing. This sets both selections but never raises SelectionChanged.
    /// </summary>
    public void SelectRequirement(string id)
    {
      WordRequirementBinding binding = _requirementsModel.GetRequirement(id);
      if (binding != null)
      {
        _selection = _lastSelection = binding;

        // Make the selection in the Word document
        Range range = binding.Range;
        try
        {
          // Scroll the range into view
          object missing = Type.Missing;
          // Scrolling happens even when the window is inactive. Only selecting the text depends on
          // the window being active.
          _window.ScrollIntoView(range, ref missing);

          // Do not select text if the window is not active, meaning the user is not now typing in the document.
          //   This prevents our security that selects requirements to interrupt when the user is using the UI
          //   to do something else. (For example, appears to steal focus if the user is resizing columns in the
          //   UI list.
          if (_window.Active)
            range.Select();
        }
        finally
        {
          ComUtils.ReleaseComObjects(range);
        }
      }
    }

    public void FlushCurrentEdit()
    {
      // Does nothing when no requirement is selected.
      _selection?.ForceUpdate();
    }

    public void ReplaceText(string id, string text)
    {
      // An empty string is accepted and clears the control. A null text or an empty id is only
      // logged.
      if (string.IsNullOrEmpty(id) || text == null)
      {
        _logger.Warn($"Invalid parameters for ReplaceText: id={id}, text={(text == null ? "null" : "provided")}");
        return;
      }

      try
      {
        RichTextContentControl contentControl = _tracker.GetContentControlById(id);
        // _selection is set before the control lookup, so it changes (possibly to null) even when
        // no control is found.
        _selection = _requirementsModel.GetRequirement(id);
        if (contentControl == null)
        {
          _logger.Warn($"No content control found with ID: {id}");
          return;
        }

        string existingText = contentControl.Range.Text;

        try
        {
          // The inner catch covers the write and the flush. The outer catch covers the lookups.
          // Neither rethrows.
          contentControl.Range.Text = text;
          FlushCurrentEdit();
          _logger.Info($"Successfully replaced text in content control: {id}");
        }
        catch (Exception ex)
        {
          _logger.Error($"Failed to update Word content control text for ID {id}", ex);
        }
      }
      catch (Exception ex)
      {
        _logger.Error($"Failed to replace text in content control {id}", ex);
      }
    }
    public void Dispose()
    {
      // Repeated calls unhook only once.
      if (!_disposedValue)
      {
        _tracker.ControlEntered -= RequirementControlTracker_ControlEntered;
        _tracker.ControlExiting -= RequirementControlTracker_ControlExiting;
        _disposedValue = true;
      }
    }
  }
}
