/*
 * Mails a telemetry package as an attachment over SMTP, using account lines read from an embedded
 * resource. The first two non-empty lines serve as the user name and the password, and the user
 * name is both the sender and the recipient. When those lines are missing, or when building or
 * sending the mail throws, the package goes to ManualSender instead.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using BrataTo.Common.Properties;
using log4net;

namespace BrataTo.Common.Telemetry
{
    /// <summary>
    /// Mails a telemetry package with the product's mail account (credentials from the resource
    /// telemetry_credentials, "user" and "password" on two lines). Without credentials, or when
    /// sending fails, the package is handed to the manual sender.
    /// </summary>
    public class GMailSender
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GMailSender));

        private readonly string _systemId;
        private readonly ManualSender _next;

        public GMailSender(string systemId, ManualSender next)
        {
            _systemId = systemId;
            _next = next ?? throw new ArgumentNullException(nameof(next));
        }

        public void Send(string packagePath)
        {
            var credentials = Resources.telemetry_credentials;
            // The text is split on both CR and LF with empty entries dropped, so CRLF and LF line
            // endings give the same two lines; a missing or empty resource gives no lines.
            var lines = credentials == null || credentials.Length == 0
                ? Array.Empty<string>()
                : Encoding.UTF8.GetString(credentials).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than two lines, such as a user name alone, goes straight to the manual route
            // without trying the network.
            if (lines.Length < 2)
            {
                _next.Send(packagePath, _systemId);
                return;
            }

            try
            {
                using var client = new SmtpClient("smtp.gmail.com", 587)
                {
                    EnableSsl = true,
                    Credentials = new NetworkCredential(lines[0], lines[1])
                };
                using var message = new MailMessage(lines[0], lines[0], $"{Resources.BrataTo_TelemetryEmail} {_systemId}", _systemId);
                message.Attachments.Add(new Attachment(packagePath));
                client.Send(message);
            }
            catch (Exception ex)
            {
                _logger.Warn("Sending the telemetry by mail failed", ex);
                _next.Send(packagePath, _systemId);
            }
        }
    }
}
