/*
 * Machine identifier plus captured details grouped by category, each group mapping a property name
 * to its text value.
 */
using System;
using System.Collections.Generic;

namespace BrataTo.Telemetry
{
    [Serializable]
    internal class HostSystem
    {
        public string ID { get; set; }
        public Dictionary<string, Dictionary<string,string>> Details { get; set; }

        public HostSystem(string systemId,
            Dictionary<string, Dictionary<string, string>> properties)
        {
            ID = systemId;
            Details = properties;
        }
    }
}
