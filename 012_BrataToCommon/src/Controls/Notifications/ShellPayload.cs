using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>What the notifications page shows: the notices, which of them are new, and whether "don't show again" is offered.</summary>
    public sealed class ShellPayload
    {
        [JsonPropertyName("client")]
        public string Client { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("notices")]
        public IReadOnlyList<Notice> Notices { get; set; }

        [JsonPropertyName("unseenIds")]
        public List<string> UnseenIds { get; set; }

        [JsonPropertyName("canDismiss")]
        public bool CanDismiss { get; set; }
    }
}
