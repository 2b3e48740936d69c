/*
 * Group record from the configuration-groups endpoint; Convert passes Name first, then GroupId, to
 * AccessGroup.
 */
namespace BrataTo.IdentityManagement.Cloud
{
    public class ConfigurationGroup
    {
        public string GroupId { get; set; }
        public string Name { get; set; }

        public AccessGroup Convert()
        {
            return new AccessGroup(Name, GroupId);
        }
    }
}
