using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>
    /// The decisions about notices, free of I/O: reading a feed, choosing the remote or the
    /// bundled list, what is still unseen, and recording a dismissal.
    /// </summary>
    public static class NotificationRules
    {
        private sealed class Feed
        {
            public List<Notice> Notices { get; set; }
        }

        private static readonly JsonSerializerOptions FEED_OPTIONS = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// A feed is {"notices": [...]}. Notices without an id are dropped, as is a repeated id.
        /// Malformed JSON throws.
        /// </summary>
        public static IReadOnlyList<Notice> ParseFeed(string json)
        {
            var feed = JsonSerializer.Deserialize<Feed>(json, FEED_OPTIONS);
            return (feed?.Notices ?? new List<Notice>())
                .Where(notice => notice != null && !string.IsNullOrWhiteSpace(notice.Id))
                .GroupBy(notice => notice.Id, StringComparer.Ordinal)
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// The remote feed replaces the bundled list whenever it has any notice. Of that list, the
        /// notices for this client, version and time are kept, newest first.
        /// </summary>
        public static IReadOnlyList<Notice> SelectNotices(IReadOnlyList<Notice> bundled, IReadOnlyList<Notice> remote, NotificationContext context)
        {
            var source = remote != null && remote.Count > 0 ? remote : bundled ?? Array.Empty<Notice>();
            return source.Where(notice => AppliesTo(notice, context))
                         .OrderByDescending(notice => notice.Date ?? DateTimeOffset.MinValue)
                         .ToList();
        }

        /// <summary>
        /// Without a dismissal for this version every notice is unseen: a new version shows the
        /// notices again.
        /// </summary>
        public static IEnumerable<Notice> UnseenNotices(IReadOnlyList<Notice> notices, DismissalState dismissal, string version)
        {
            if (dismissal == null || !string.Equals(dismissal.Version, version, StringComparison.Ordinal))
                return notices;

            var dismissed = new HashSet<string>(dismissal.DismissedIds, StringComparer.Ordinal);
            return notices.Where(notice => !dismissed.Contains(notice.Id));
        }

        /// <summary>Adds the ids to the dismissal of this version; a dismissal of another version is replaced.</summary>
        public static DismissalState ApplyDismiss(DismissalState current, string version, IEnumerable<string> ids)
        {
            var kept = current != null && string.Equals(current.Version, version, StringComparison.Ordinal)
                ? current.DismissedIds
                : Enumerable.Empty<string>();
            return new DismissalState(version, kept.Concat(ids).Distinct(StringComparer.Ordinal).ToList());
        }

        private static bool AppliesTo(Notice notice, NotificationContext context)
        {
            if (notice.Clients != null && notice.Clients.Count > 0
                && !notice.Clients.Any(client => string.Equals(client, context.Client, StringComparison.OrdinalIgnoreCase)))
                return false;

            if (notice.StartsAt.HasValue && context.Now < notice.StartsAt.Value) return false;
            if (notice.EndsAt.HasValue && context.Now >= notice.EndsAt.Value) return false;

            if (!Version.TryParse(context.Version, out var version)) return true;
            if (Version.TryParse(notice.MinVersion, out var min) && version < min) return false;
            if (Version.TryParse(notice.MaxVersion, out var max) && version > max) return false;
            return true;
        }
    }
}
