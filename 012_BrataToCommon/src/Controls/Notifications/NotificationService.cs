/*
 * Builds each session's notice payload by merging a bundled list with a remote feed that is only
 * waited on briefly, then tracks which notices were shown or dismissed. StartRemoteFetch caches a
 * single remote task under the lock, and GetPayloadAsync reuses it, so every payload request on
 * one instance shares one fetch. ClaimAutoShow, ReleaseAutoShow and RecordShownThisSession all
 * change one per-session id set under that same lock. RecordClose can also persist a per-version
 * dismissal through the injected load and save delegates. CreateDefault wires the real sources,
 * the settings store and a UTC clock, and uses registry values to decide whether a remote source
 * exists.
 */
using log4net;
using Microsoft.Win32;
using BrataTo.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>
    /// Decides which notices this session should show. Sources, the settings store and the clock
    /// are injected so the decision can be tested without a network or WebView2.
    /// </summary>
    public sealed class NotificationService
    {
        /// <summary>
        /// The callers in this document pass this as the remote bound. A fetch still running past
        /// it keeps going, and because the task is cached, a later GetPayloadAsync call can pick up
        /// its finished result.
        /// </summary>
        public static readonly TimeSpan REMOTE_WAIT = TimeSpan.FromSeconds(1.5);

        private static readonly ILog _logger = LogManager.GetLogger(typeof(NotificationService));
        /// <summary>
        /// Lazy, so CreateDefault and its registry and resource reads run once, on the first access
        /// to Default.
        /// </summary>
        private static readonly Lazy<NotificationService> _default = new(CreateDefault);

        private readonly INotificationSource _bundled;
        private readonly INotificationSource _remote;
        private readonly string _client;
        private readonly string _version;
        private readonly Func<DismissalState> _loadDismissal;
        private readonly Action<DismissalState> _saveDismissal;
        private readonly Func<DateTimeOffset> _clock;

        /// <summary>
        /// Null until the first StartRemoteFetch. After that it is never replaced for the life of
        /// this instance.
        /// </summary>
        private Task<IReadOnlyList<Notice>> _remoteNotices;
        private readonly object _lock = new();
        /// <summary>
        /// Ordinal comparison, so ids match only when they are exactly equal, including case.
        /// </summary>
        private readonly HashSet<string> _shownThisSession = new(StringComparer.Ordinal);

        public NotificationService(INotificationSource bundled, INotificationSource remote, string client,
                                   string version, Func<DismissalState> loadDismissal,
                                   Action<DismissalState> saveDismissal, Func<DateTimeOffset> clock)
        {
            _bundled = bundled;
            _remote = remote;
            _client = client;
            _version = version;
            _loadDismissal = loadDismissal;
            _saveDismissal = saveDismissal;
            _clock = clock;
        }

        public static NotificationService Default => _default.Value;

        public string Client => _client;

        /// <summary>Fetches the remote feed once for the session. Returns immediately.</summary>
        public void StartRemoteFetch()
        {
            lock (_lock)
            {
                // Assigning with ??= inside the lock keeps two racing callers from starting two
                // fetches. A null remote becomes an already completed empty task, so
                // GetPayloadAsync never sees a null task.
                _remoteNotices ??= _remote == null
                    ? Task.FromResult<IReadOnlyList<Notice>>(Array.Empty<Notice>())
                    : Task.Run(() => _remote.GetNoticesAsync());
            }
        }

        /// <summary>
        /// Waits at most <paramref name="remoteWait"/> for the remote feed, then falls back to the bundled list.
        /// </summary>
        public async Task<ShellPayload> GetPayloadAsync(TimeSpan remoteWait)
        {
            StartRemoteFetch();

            // The bundled list is awaited with no bound. Only the remote feed is limited by
            // remoteWait.
            var bundled = await _bundled.GetNoticesAsync();
            var remoteTask = _remoteNotices;
            // WhenAny yields remoteTask only if it finished within the wait, so Result does not
            // block here. With a 1.5 s wait and a 3 s fetch, this call gets no remote notices.
            var remote = await Task.WhenAny(remoteTask, Task.Delay(remoteWait)) == remoteTask
                ? remoteTask.Result
                : Array.Empty<Notice>();

            // The time comes from the injected clock, so tests can fix it.
            var notices = NotificationRules.SelectNotices(bundled, remote,
                new NotificationContext(_client, _version, _clock()));

            // UnseenIds are checked against the persisted dismissal for this version, while
            // Notices holds the full selected list.
            return new ShellPayload
            {
                Client = _client,
                Version = _version,
                Notices = notices,
                UnseenIds = NotificationRules.UnseenNotices(notices, _loadDismissal(), _version)
                                             .Select(notice => notice.Id).ToList(),
                CanDismiss = true
            };
        }

        /// <summary>
        /// The payload for an auto-show, keeping only notices this session hasn't shown yet and claiming
        /// them. Returns null when there's nothing unclaimed to show.
        /// </summary>
        public ShellPayload ClaimAutoShow(ShellPayload payload)
        {
            lock (_lock)
            {
                // Keeps the UnseenIds order and drops ids already claimed or recorded this
                // session. For example, UnseenIds [a, b, c] with b already shown gives [a, c].
                var claimed = payload.UnseenIds.Where(id => !_shownThisSession.Contains(id)).ToList();
                if (claimed.Count == 0) return null;

                // The ids are claimed before returning, so a concurrent auto-show sees them as
                // taken.
                _shownThisSession.UnionWith(claimed);
                // Notices whose id is not claimed are dropped, even if they are in the payload.
                var claimedSet = new HashSet<string>(claimed, StringComparer.Ordinal);
                return new ShellPayload
                {
                    Client = payload.Client,
                    Version = payload.Version,
                    Notices = payload.Notices.Where(notice => claimedSet.Contains(notice.Id)).ToList(),
                    UnseenIds = claimed,
                    CanDismiss = payload.CanDismiss
                };
            }
        }

        /// <summary>Gives back claimed ids when the auto-show was cancelled before anyone saw them.</summary>
        public void ReleaseAutoShow(IEnumerable<string> claimedIds)
        {
            // Ids that are not in the set are ignored.
            lock (_lock) _shownThisSession.ExceptWith(claimedIds);
        }

        /// <summary>
        /// Marks these notices as shown, so a later auto-trigger in this session won't show them again.
        /// </summary>
        public void RecordShownThisSession(IEnumerable<string> shownIds)
        {
            lock (_lock) _shownThisSession.UnionWith(shownIds);
        }

        /// <summary>
        /// Remembers the shown notices for this session and, when the user asked not to see them again,
        /// persists the dismissal for this version.
        /// </summary>
        public void RecordClose(bool dontShowAgain, IEnumerable<string> shownIds)
        {
            // Materialized once, because the ids are used twice below.
            var shown = shownIds.ToList();
            RecordShownThisSession(shown);
            // Without the don't-show-again flag, only the session memory changes and nothing is
            // persisted.
            if (!dontShowAgain) return;

            try
            {
                // Load, merge, then save. A failure in either delegate is logged and swallowed, so
                // closing never throws from here.
                _saveDismissal(NotificationRules.ApplyDismiss(_loadDismissal(), _version, shown));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to save the notifications dismissal", ex);
            }
        }

        private static NotificationService CreateDefault()
        {
            var versionGetter = VersionGetter.Instance;
            // This one string is both the Client-Version header for the remote feed and the key
            // dismissals are stored under.
            var version = versionGetter.QvsVersion.ToString();
            var isWord = versionGetter.OfficeApp == OfficeApp.WORD;

            // Word and Excel each read their own registry subkey.
            var registryKey = "SOFTWARE\\SELDENO\\BrataTo" + (isWord ? "Word" : "Excel");
            INotificationSource remote = null;

            // The feed is on unless a DWORD of 0 is found, because a missing value reads as 1.
            if (ReadRegistryInt(registryKey, "NotificationsFeedEnabled") != 0)
            {
                // A registry URL wins over the embedded config. If both are null, remote stays
                // null and StartRemoteFetch substitutes an empty result.
                var url = ReadRegistryString(registryKey, "NotificationsFeedUrl") ?? ReadConfiguredFeedUrl();
                if (url != null)
                    remote = new RemoteNotificationSource(url, versionGetter.OfficeApp.Name, version,
                                                          RemoteNotificationSource.DEFAULT_TIMEOUT);
            }
            else
            {
                _logger.Info("Notification feed disabled by the NotificationsFeedEnabled registry value");
            }

            return new NotificationService(
                new BundledNotificationSource(),
                remote,
                isWord ? "word" : "excel",
                version,
                LoadDismissal,
                SaveDismissal,
                () => DateTimeOffset.UtcNow);
        }

        private static DismissalState LoadDismissal()
        {
            var settings = SystemSettings.Default;
            // An empty or missing stored version means there is no dismissal, and null is
            // returned.
            return string.IsNullOrEmpty(settings.NotificationsDismissedVersion)
                ? null
                : new DismissalState(settings.NotificationsDismissedVersion,
                                     settings.NotificationsDismissedIds ?? new List<string>());
        }

        private static void SaveDismissal(DismissalState state)
        {
            var settings = SystemSettings.Default;
            settings.NotificationsDismissedVersion = state.Version;
            // Copied into a new List before being assigned to the settings property.
            settings.NotificationsDismissedIds = state.DismissedIds.ToList();
            settings.Save();
        }

        private static string ReadConfiguredFeedUrl()
        {
            try
            {
                var json = ShellResources.ReadText(ShellResources.CONFIG);
                using var document = JsonDocument.Parse(json);
                // A missing feedUrl makes GetProperty throw, and the catch below turns that into
                // null.
                return document.RootElement.GetProperty("feedUrl").GetString();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to read the notification feed URL", ex);
                return null;
            }
        }

        /// <summary>Defaults to 1 (enabled) when the value is absent or not a DWORD.</summary>
        private static int ReadRegistryInt(string subKey, string name)
            => ReadRegistryValue(subKey, name) is int value ? value : 1;

        /// <summary>
        /// A whitespace-only string counts as unset.
        /// </summary>
        private static string ReadRegistryString(string subKey, string name)
            => ReadRegistryValue(subKey, name) is string value && !string.IsNullOrWhiteSpace(value) ? value : null;

        /// <summary>
        /// HKLM first, then HKCU. Null when neither key sets the value.
        /// </summary>
        private static object ReadRegistryValue(string subKey, string name)
        {
            // HKLM comes first, so a machine-wide value overrides the per-user one. A failure
            // opening one hive is logged and the next hive is tried.
            foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using var key = hive.OpenSubKey(subKey);
                    // Any non-null value stops the search, whatever its type. For example, a
                    // string NotificationsFeedEnabled in HKLM makes ReadRegistryInt return 1
                    // without checking HKCU.
                    if (key?.GetValue(name) is { } value) return value;
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat("Failed to read {0}\\{1}\\{2}: {3}", hive.Name, subKey, name, ex.Message);
                }
            }

            return null;
        }
    }
}
