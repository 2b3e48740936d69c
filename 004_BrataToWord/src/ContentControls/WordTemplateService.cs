using BrataTo.Analysis;
using BrataTo.Common.Templates;
using BrataTo.Word.Extensions;
using System.Linq;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.RequirementMarking.Options;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.ContentControls
{
  /// <summary>
  /// Class used to Add, Remove, or Update templates into a Word document.
  /// </summary>
  internal sealed class WordTemplateService : ITemplateService
  {
    private readonly Window _window;
    private readonly RequirementBindingManager _bindingManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="WordTemplateService"/> class with
    /// the specified Word Window and a RequirementBindingManager.
    /// </summary>
    /// <param name="window">Current Word window</param>
    /// <param name="bindingManager">The RequirementBindingManager used to manage document bindings.</param>
    public WordTemplateService(Window window, RequirementBindingManager bindingManager)
    {
      _window = window ?? throw new System.ArgumentNullException(nameof(window));
      _bindingManager = bindingManager ?? throw new System.ArgumentNullException(nameof(bindingManager));
    }

    /// <summary>
    /// Adds Template to content control via range.
    /// </summary>
    /// <param name="template">Template</param>
    public void AddTemplate(Template template)
    {
      var seletectionRange = _window.Selection.Range;
      // When the selection sits in a nested control, the range widens to each enclosing
      // non-requirement control. It stops below the first requirement control, or at the outermost
      // control.
      if (seletectionRange.GetContentControls().Any() && seletectionRange.GetContentControls().First().Range.ParentContentControl != null)
      {
        ContentControl contentControlParent = seletectionRange.GetContentControls().First().Range.ParentContentControl;
        while (contentControlParent != null)
        {
          if (ContentControlType.IsRequirement(contentControlParent))
            break;

          seletectionRange = contentControlParent.Range;
          contentControlParent = contentControlParent.ParentContentControl;
        }
      }
      // Location is a start offset. For example, "shall" at 4 gives Span(4, 9).
      var position = template.TemplateWords.Select(x => new Span(x.Location, x.Text.Length + x.Location)).ToArray();

      // Record an undoable action so the control can be added/removed without leaving an unlinked control in the document
      _window.Application.UndoRecord.StartCustomRecord("Add template");
      try
      {
        // Taken before SetText, which rewrites the range contents.
        bool hasReqControl = seletectionRange.ContainsRequirement();
        
        SetText(seletectionRange, template.FullText);
        _bindingManager.AddPlaceholderContentControls(seletectionRange, position);
        // A new requirement wraps the range only when it held none before.
        if (!hasReqControl)
          _bindingManager.AddRequirements(new RequirementRanges[] { new RequirementRanges(seletectionRange) }, true);
      }
      finally
      {
        // Closed in finally so a failed insertion never leaves the custom record open.
        _window.Application.UndoRecord.EndCustomRecord();
      }
    }

    /// <summary>
    /// Sets the text of the range while preserving background color of the requirement range
    /// </summary>
    private static void SetText(Range range, string text)
    {
      // Read before the text is replaced and written back afterwards, so the requirement's
      // background survives the new text.
      var backgroundColor = range.Font.Shading.BackgroundPatternColor;
      var selectText = range.Text;

      if (selectText != null && selectText.EndsWith("\r"))
        range.SetRange(range.Start, range.End - 1);  //Content Controls include \r at end

      range.Text = text;
      range.Font.Shading.BackgroundPatternColor = backgroundColor;
    }
  }
}
