/*
 * Licence type and expiry timestamp, copied onto QVS session start events; both are set only by
 * the constructor.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    public class License
    {
        public string Type { get; private set; }
        public long ExpiryTimeStamp { get; private set; }

        public License(string type, long expiryTimeStamp)
        {
            Type = type;
            ExpiryTimeStamp = expiryTimeStamp;
        }
    }
}
