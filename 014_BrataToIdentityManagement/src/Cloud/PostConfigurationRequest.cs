/*
 * Body for an access-group save: the configuration JSON is read into it and GroupIds is filled
 * before posting.
 */
namespace BrataTo.IdentityManagement.Cloud
{
    using System.Collections.Generic;
    public class PostConfigurationRequest
    {
        public Dictionary<string, object> Data { get; set; }
        public string ConfigurationName { get; set; }
        public string ConfigurationSchemaVersion { get; set; }
        public List<string> GroupIds { get; set; }
    }
}
