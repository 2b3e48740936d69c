/*
 * Holds the VSTO host document that the requirement marker works on.
 */
namespace BrataTo.Word.RequirementMarking.Finder
{
    internal sealed partial class RequirementMarker
    {
        private readonly Microsoft.Office.Tools.Word.Document _doc;
    }
}
