/*
 * Immutable name and version of the tracked product, both stored as strings exactly as given.
 */
using System;

namespace BrataTo.Telemetry
{
    [Serializable]
    public class Product
    {
        public string Name { get; }
        public string Version { get; }

        public Product(string name, string version)
        {
            Name = name;
            Version = version;
        }
    }
}
