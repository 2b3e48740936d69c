/*
 * Represents one application run: a new random GUID string id, the tracked product and the host
 * system id, all fixed at construction.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class ApplicationSession
    {
        public string ID { get; }
        public Product Product { get; }
        public string HostsystemId { get; }

        public ApplicationSession(Product productBeingTracked, string systemId)
        {
            ID = Guid.NewGuid().ToString();
            Product = productBeingTracked;
            HostsystemId = systemId;
        }
    }
}
