/*
 * Describes a snapshot's source document; LastSyncedAt is a long whose unit is not fixed here.
 */
namespace BrataTo.Snapshots.Model
{
    public class SnapshotSourceData
    {
        public long LastSyncedAt { get; set; }
        public string Client { get; set; }
        public string DocumentName { get; set; }
        public string RmTool { get; set; }
        public string DocumentId { get; set; }
    }

}
