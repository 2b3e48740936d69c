/*
 * Carries the configuration id, name and integer version, plus a QwlVersion string, for a
 * snapshot.
 */
namespace BrataTo.Snapshots.Model
{
    public class SnapshotMetadata
    {
        public string ConfigurationId { get; set; }
        public string ConfigurationName { get; set; }
        public int ConfigurationVersion { get; set; }
        public string QwlVersion { get; set; }
    }
}
