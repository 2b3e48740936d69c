/*
 * Fields of the selection provider: the requirements model, the binding currently selected, and
 * the one selected before it.
 */
using BrataTo.Common.Model;
using BrataTo.Word.RequirementMarking;

namespace BrataTo.Word.ContentControls
{
  internal sealed partial class WordSelectionProvider
  {
    private readonly RequirementsModel<WordRequirementBinding> _requirementsModel;
    private WordRequirementBinding _selection;
    private WordRequirementBinding _lastSelection;
  }
}
