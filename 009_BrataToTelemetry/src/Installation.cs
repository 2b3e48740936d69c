/*
 * Serializable type with no state; ConfigurationProvider passes null in its place.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class Installation
    {
        public Installation()
        {
        }
    }
}
