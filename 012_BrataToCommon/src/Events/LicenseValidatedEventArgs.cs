/*
 * Event data reporting whether a license is activated, together with the strategy that was used.
 */
using System;

using BrataTo.Licensing;


namespace BrataTo.Common.Events
{
    public sealed class LicenseValidatedEventArgs : EventArgs
    {
        public ILicenseStrategy LicenseStrategy { get; }

        public bool IsActivated { get; }

        public LicenseValidatedEventArgs(bool isActivated, ILicenseStrategy licenseStrategy)
        {
            // The strategy must not be null and throws ArgumentNullException otherwise; the flag
            // has no check.
            LicenseStrategy = licenseStrategy ?? throw new ArgumentNullException(nameof(licenseStrategy));
            IsActivated = isActivated;
        }
    }
}
