/*
 * Id-only form of the current context placed in each TelemetryRecord; a null session gives a null
 * id, and the timestamp is in Unix seconds.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class Context
    {
        public string ActiveAppSessionId { get; private set; }
        public string ActiveQvsSessionId { get; private set; }
        public int TimeStamp { get; private set; }

        public Context(ApplicationSession currentAppSession, QvsSession currentQvsSession, int currentUnixTimeStamp)
        {
            ActiveAppSessionId = currentAppSession?.ID;
            ActiveQvsSessionId = currentQvsSession?.ID;
            TimeStamp = currentUnixTimeStamp;
        }
    }
}
