namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>Decides whether a snapshot of the analysis may be created now, and why not.</summary>
    public interface ISnapshotEnabledStateService
    {
        bool CanCreateSnapshot();

        string GetSnapshotInfoMessage();

        bool IsAnalysisStale { set; }
    }
}
