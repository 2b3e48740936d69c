/*
 * Response to a snapshot POST, carrying only a timeline URL string.
 */
namespace BrataTo.Snapshots.Models
{
    public class CreateSnapshotResponse
    {
        public string TimelineUrl { get; set; }
    }
}
