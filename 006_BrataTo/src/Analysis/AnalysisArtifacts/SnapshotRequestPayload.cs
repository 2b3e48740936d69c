/*
 * Groups metadata, source, summary and analysis data into one object that SnapshotClient posts as
 * the request body.
 */
using BrataTo.Snapshots.Model;

namespace BrataTo.Analysis.AnalysisArtifacts
{
    public class SnapshotRequestPayload
    {
        public SnapshotMetadata Metadata { get; set; }
        public SnapshotSourceData Source { get; set; }
        public SnapshotSummaryData SummaryData { get; set; }
        public SnapshotAnalysisData Data { get; set; }
    }
}
