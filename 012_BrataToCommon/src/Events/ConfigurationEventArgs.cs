/*
 * Sealed event data carrying a BrataToConfiguration, stored as given, with null allowed.
 */
using System;
using BrataTo.Analysis;

namespace BrataTo.Common.Events
{
    public sealed class ConfigurationEventArgs : EventArgs
    {
        public BrataToConfiguration Configuration { get; }

        public ConfigurationEventArgs(BrataToConfiguration configuration)
        {
            Configuration = configuration;
        }
    }
}
