using System;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Shown in place of a tab's results when its analysis was cancelled, with a button that reruns
    /// the whole analysis.
    /// </summary>
    public class AnalysisCancelledControl : AnalysisErrorControl
    {
        public AnalysisCancelledControl() : base("Analysis Cancelled", "was cancelled before it finished")
        {
        }

        /// <summary>
        /// Names the analysis in the message; until this is called, the button does nothing.
        /// </summary>
        public void Setup(AnalysisType analysisType, Action rerunAnalysisAction)
        {
            AnalysisType = analysisType.ToString();
            Setup(rerunAnalysisAction);
        }
    }
}
