namespace BrataTo.Common.Analysis
{
    /// <summary>Where an analysis run stands.</summary>
    public enum ProgressStatus
    {
        NotStarted,
        Analyzing,
        Complete,
        Canceled,
        Unsuccessful
    }
}
