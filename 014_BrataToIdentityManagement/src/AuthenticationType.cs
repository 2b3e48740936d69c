/*
 * Authentication kinds; ActiveDirectory is zero, so an unset value means ActiveDirectory.
 */
namespace BrataTo.IdentityManagement
{
    internal enum AuthenticationType
    {
        ActiveDirectory = 0,
        Internal,
        Cloud
    }
}
