/*
 * Exception type for licensing failures, marked serializable; the constructor that takes only an
 * inner exception supplies a fixed generic message.
 */
using System;

namespace BrataTo.Licensing
{
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) {}

        public LicenseException(string message, Exception innerException) : base(message, innerException) { }

        public LicenseException(Exception innerException) : base("Exception occured during licensing process", innerException) { }

        public LicenseException() : base() { }
    }
}
