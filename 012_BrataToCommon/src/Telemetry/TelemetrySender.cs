using System;

namespace BrataTo.Common.Telemetry
{
    /// <summary>Sends a telemetry package through the mail sender chain.</summary>
    public class TelemetrySender
    {
        private readonly GMailSender _sender;

        public TelemetrySender(GMailSender sender)
        {
            _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public void Send(string packagePath) => _sender.Send(packagePath);
    }
}
