/*
 * Checks NotificationRules: parsing a feed, choosing notices for a client, version and time, and
 * hiding the ones dismissed for the current version.
 */
using System;
using System.Linq;
using BrataTo.Common.Controls.Notifications;
using Xunit;

namespace BrataTo.Tests.Common
{
    public class NotificationRulesTests
    {
        /// <summary>
        /// A fixed Now makes the time filters give the same answer on every run.
        /// </summary>
        private static readonly DateTimeOffset Now = new DateTimeOffset(2025, 6, 1, 0, 0, 0, TimeSpan.Zero);

        [Fact]
        public void ParseFeedKeepsNoticesWithAnIdOnce()
        {
            var notices = NotificationRules.ParseFeed(@"{""notices"": [
                {""id"": ""a"", ""title"": ""A"", ""clients"": [""word""]},
                {""title"": ""no id""},
                {""id"": ""a"", ""title"": ""again""}]}");

            // The entry without an id is dropped, and of the two entries with id "a" only the
            // first, titled "A", is kept.
            Assert.Equal("a", Assert.Single(notices).Id);
            Assert.Equal(("A", "word"), (notices[0].Title, notices[0].Clients.Single()));
            Assert.ThrowsAny<Exception>(() => NotificationRules.ParseFeed("not json"));
        }

        [Fact]
        public void RemoteNoticesReplaceTheBundledOnesAndAreFilteredForThisClientVersionAndTime()
        {
            var bundled = new BundledNotificationSource().GetNoticesAsync().Result;
            var remote = NotificationRules.ParseFeed(@"{""notices"": [
                {""id"": ""old"", ""date"": ""2025-01-01T00:00:00Z""},
                {""id"": ""new"", ""date"": ""2025-05-01T00:00:00Z""},
                {""id"": ""excel"", ""clients"": [""excel""]},
                {""id"": ""later"", ""minVersion"": ""7.2""},
                {""id"": ""ended"", ""endsAt"": ""2025-05-31T00:00:00Z""},
                {""id"": ""future"", ""startsAt"": ""2025-07-01T00:00:00Z""}]}");
            var context = new NotificationContext("word", "7.1.0.0", Now);

            // "excel" fails the client filter, "later" needs 7.2, "ended" ended before Now and
            // "future" starts after it; the two left come newest date first, and no bundled notice
            // is mixed in.
            Assert.Equal(new[] { "new", "old" }, NotificationRules.SelectNotices(bundled, remote, context).Select(n => n.Id));
            // With no remote notices, the bundled set is used instead, and it yields a single
            // notice.
            Assert.Equal(new[] { "whats-new-notifications" }, NotificationRules.SelectNotices(bundled, Array.Empty<Notice>(), context).Select(n => n.Id));
        }

        [Fact]
        public void DismissedNoticesStayHiddenUntilANewVersion()
        {
            var notices = NotificationRules.ParseFeed(@"{""notices"": [{""id"": ""a""}, {""id"": ""b""}]}");

            // With no dismissal record, every notice is unseen.
            Assert.Equal(new[] { "a", "b" }, NotificationRules.UnseenNotices(notices, null, "7.1").Select(n => n.Id));

            var dismissal = NotificationRules.ApplyDismiss(null, "7.1", new[] { "a" });
            Assert.Equal(new[] { "b" }, NotificationRules.UnseenNotices(notices, dismissal, "7.1").Select(n => n.Id));

            dismissal = NotificationRules.ApplyDismiss(dismissal, "7.1", new[] { "b", "a" });
            // Dismissing "b" and "a" again under the same version adds "b" without repeating "a".
            Assert.Equal(new[] { "a", "b" }, dismissal.DismissedIds);
            Assert.Empty(NotificationRules.UnseenNotices(notices, dismissal, "7.1"));

            // Dismissals recorded for 7.1 do not apply under 7.2.
            Assert.Equal(new[] { "a", "b" }, NotificationRules.UnseenNotices(notices, dismissal, "7.2").Select(n => n.Id));
            dismissal = NotificationRules.ApplyDismiss(dismissal, "7.2", new[] { "b" });
            // Dismissing under a new version replaces the record, keeping only the new version and
            // its ids.
            Assert.Equal(("7.2", "b"), (dismissal.Version, dismissal.DismissedIds.Single()));
        }
    }
}
