using System;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>Who asks for notices and when: the client ("word"/"excel"), the add-in version and the time.</summary>
    public sealed class NotificationContext
    {
        public NotificationContext(string client, string version, DateTimeOffset now)
        {
            Client = client;
            Version = version;
            Now = now;
        }

        public string Client { get; }

        public string Version { get; }

        public DateTimeOffset Now { get; }
    }
}
