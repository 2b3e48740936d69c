/*
 * Fields of the progress window: the host document and a read-only list of requirement bindings.
 */
using System.Collections.Generic;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal sealed partial class AutoFindProgressWindow
    {
        private readonly Microsoft.Office.Tools.Word.Document _document;
        private readonly IReadOnlyList<WordRequirementBinding> _currentRequirements;
    }
}
