using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>
    /// One "What's new" notice of the feed. Clients and the version range limit who sees it (empty
    /// means everyone); StartsAt/EndsAt limit when.
    /// </summary>
    public sealed class Notice
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        /// <summary>HTML shown as the notice's content.</summary>
        [JsonPropertyName("body")]
        public string Body { get; set; }

        [JsonPropertyName("date")]
        public DateTimeOffset? Date { get; set; }

        [JsonPropertyName("clients")]
        public List<string> Clients { get; set; }

        [JsonPropertyName("minVersion")]
        public string MinVersion { get; set; }

        [JsonPropertyName("maxVersion")]
        public string MaxVersion { get; set; }

        [JsonPropertyName("startsAt")]
        public DateTimeOffset? StartsAt { get; set; }

        [JsonPropertyName("endsAt")]
        public DateTimeOffset? EndsAt { get; set; }
    }
}
