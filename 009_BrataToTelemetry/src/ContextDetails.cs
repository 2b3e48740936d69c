/*
 * Snapshot of the active sessions and timestamp, holding the full session objects plus a Context
 * built from the same three values, so both views always agree.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class ContextDetails
    {
        public ApplicationSession ActiveAppSession { get; private set; }
        public QvsSession ActiveQvsSession { get; private set; }
        public int TimeStamp { get; private set; }
        public Context Context { get; private set; }

        public ContextDetails(ApplicationSession currentAppSession, QvsSession currentQvsSession, int currentUnixTimeStamp)
        {
            ActiveAppSession = currentAppSession;
            ActiveQvsSession = currentQvsSession;
            TimeStamp = currentUnixTimeStamp;
            Context = new Context(ActiveAppSession, ActiveQvsSession, TimeStamp);
        }
    }
}
