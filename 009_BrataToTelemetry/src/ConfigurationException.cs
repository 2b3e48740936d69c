/*
 * Exception type for configuration failures, with the three usual constructors passing the message
 * and inner exception on to Exception.
 */
namespace BrataTo.Telemetry{
    using System;

    internal class ConfigurationException : Exception
    {
        public ConfigurationException(){}
        public ConfigurationException(string message) : base(message){}
        public ConfigurationException(string message, Exception inner) : base(message, inner){}
    }
}
