using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace BrataTo.Word.RequirementMarking.Finder
{
    /// <summary>
    /// Members run from most to least likely, taking values 0 to 2 in order.
    /// </summary>
    public enum RequirementMatchProbability
    {
        LikelyYes,
        NotSure,
        LikelyNo
    }

    /// <summary>
    /// Used to report progress via callback
    /// </summary>
    public delegate void ProgressCallback(int progress, string message = null);
}
