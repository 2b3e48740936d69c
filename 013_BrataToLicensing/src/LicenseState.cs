/*
 * ACTIVE is the only positive value; TokenizedLicenseInformation treats states above UNLICENSED as
 * active.
 */
namespace BrataTo.Licensing
{
    public enum LicenseState
    {
        ACTIVE = 2,
        UNLICENSED = 0,
        INACTIVE = -1,
        EXPIRED = -2,
        SUSPENDED = -3,
        ERROR = -4
    }
}
