/*
 * A QVS session holding a new random GUID id and a licence that may be null.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class QvsSession
    {
        public string ID { get; }
        public License Licence { get; }

        public QvsSession(License licence)
        {
            ID = Guid.NewGuid().ToString();
            Licence = licence;
        }
    }
}
