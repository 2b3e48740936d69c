/*
 * Cloud is zero, so default(ServerType) is Cloud.
 */
namespace BrataTo.IdentityManagement
{
    public enum ServerType
    {
        Cloud = 0,
        QTS = 1,
        Unknown = 2
    }
}
