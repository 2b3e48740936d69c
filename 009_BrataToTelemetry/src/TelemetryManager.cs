using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BrataTo.Telemetry
{
    /// <summary>
    /// Process-wide entry point. It owns the single tracker and navigation tracker, the context
    /// manager and the open QVS sessions. The static fields are not locked except through Lazy.
    /// </summary>
    public static class TelemetryManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelemetryManager));

        // Only one tracker per process
        private static Lazy<TelemetryTracker> lazyTracker = null;
        private static Lazy<NavigationTracker> lazyNavigationTracker = null;

        // Only one context manager per process
        // Global singleton to track higher order specific session information
        private static TelemetryContextManager _telemetryContextManager;

        // Opt-in for navigation telemetry.
        private static volatile bool _navigationTrackingEnabled;

        // Receives navigation events once the session context has been appended.
        private static Action<string, IDictionary<string, string>> _navigationEventPoster;

        /// <summary>
        /// Keyed by the caller's session instance string. This plain Dictionary is not
        /// synchronised, even though the deregister note describes several threads.
        /// </summary>
        private static readonly Dictionary<string, QvsSession> _activeQVSSessions = new Dictionary<string, QvsSession>();

        private const string START = "Start";
        private const string END = "End";

        // Session identity keys, set on the wire schema for navigation events.
        internal const string SessionIdKey = "sessionId";
        internal const string AppSessionIdKey = "appSessionId";

        // Optional per-document identity for document-correlated events.
        internal const string DocumentIdKey = "documentId";

        // The document the focused view is bound to; stamped onto navigation
        // events as documentId.
        private static volatile string _focusedDocumentId;

        public static string GetCurrentlyTrackedSystemID()
        { 
            // Returns the host id of the application session, or an empty string before the
            // tracker exists.
            return _telemetryContextManager?.CurrentContextDetails?.ActiveAppSession?.HostsystemId ?? "";
        }

        /// <summary>
        /// Retrieve instance of Telemetry Tracker.
        /// </summary>
        public static ITracksTelemetry GetTelemetryTracker()
        {
            try
            {
                if (lazyTracker == null)
                {
                    // The null check and assignment are not atomic, so two threads can each create
                    // a Lazy. Lazy itself only guards the factory of a single instance.
                    lazyTracker = new Lazy<TelemetryTracker>(() =>
                    {
                        var configurationProvider = new ConfigurationProvider(new TelemetrySettingsWrapper());
                        var telemetryConfig = configurationProvider.GetInitializedTelemetryConfig();

                        HostSystem hostObj = telemetryConfig?.System;
                        Product productBeingTracked = GetProductBeingTracked();

                        ApplicationSession appSession = GetApplicationSession(hostObj?.ID, productBeingTracked);
                        IRecordsTelemetry telemetryRecorder = GetTelemetryRecorder(
                            new LogTelemetryStore(new Log4NetTelemetryLogger()));

                        // Assigned inside the factory, so _telemetryContextManager stays null
                        // until the first Value is read.
                        _telemetryContextManager = GetTelemetryContextManager(
                            telemetryConfig,
                            appSession);

                        var newTracker = new TelemetryTracker(telemetryRecorder, _telemetryContextManager);
                        // The start event is recorded while the tracker is being built, so it is
                        // always the first record of the session.
                        StartTrackApplicationSession(productBeingTracked, hostObj, appSession, newTracker);

                        return newTracker;
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to Initialize TelemetryTracker", e);
            }
            // If creating the Lazy failed, lazyTracker is still null here and this line throws
            // outside the try.
            return lazyTracker.Value;
        }

        /// <summary>
        /// Retrieve the UI navigation tracker. Null if it could not be initialized.
        /// Navigation is a parallel stream tracked alongside normal telemetry.
        /// </summary>
        public static ITracksNavigation GetNavigationTracker()
        {
            try
            {
                if (lazyNavigationTracker == null)
                {
                    lazyNavigationTracker = new Lazy<NavigationTracker>(() =>
                    {
                        // Ensures the tracker and session context have been established before
                        // the first navigation event is emitted.
                        GetTelemetryTracker();
                        // The enable check is read on every call, which lets SetNavigationTracking
                        // take effect on an existing tracker.
                        return new NavigationTracker(
                            () => DateTime.UtcNow,
                            () => _navigationTrackingEnabled,
                            ForwardNavigationEvent);
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to Initialize NavigationTracker", e);
            }
            // Returns null if creation failed; a factory that throws will throw again here.
            return lazyNavigationTracker?.Value;
        }

        private static void ResetNavigationTrackerIfCreated()
        {
            // Does not force creation just to reset it.
            if (lazyNavigationTracker?.IsValueCreated == true)
            {
                lazyNavigationTracker.Value.Reset();
            }
        }

        /// <summary>
        /// Appends the navigation-specific session context (current account session,
        /// BrataTo session, focused document) to the outgoing event details, then
        /// forwards the event to the configured poster.
        /// </summary>
        private static void ForwardNavigationEvent(string name, IDictionary<string, string> details)
        {
            // Adds to the dictionary the NavigationTracker built, so the sink sees the session ids
            // and documentId alongside From, To and DwellMsOnFrom.
            AddCurrentSessionIdentifiers(details);
            var documentId = _focusedDocumentId;
            if (details != null && !string.IsNullOrEmpty(documentId))
            {
                details[DocumentIdKey] = documentId;
            }
            // If no poster is installed, events are dropped without error.
            _navigationEventPoster?.Invoke(name, details);
        }

        /// <summary>
        /// The current account session id and BrataTo session instance, when known.
        /// </summary>
        public static void AddCurrentSessionIdentifiers(IDictionary<string, string> details)
        {
            // Adds nothing until the tracker has created the context manager.
            AddSessionIdentifiers(details, _telemetryContextManager?.CurrentContextDetails?.Context);
        }

        /// <summary>
        /// Records the document a view is bound to, so document-bearing events
        /// can be correlated to it. Pass null to clear.
        /// </summary>
        public static void SetFocusedDocument(string documentId)
        {
            _focusedDocumentId = documentId;
        }

        /// <summary>
        /// Appends the current account session id and BrataTo session instance (when known) to an event's details.
        /// </summary>
        internal static void AddSessionIdentifiers(IDictionary<string, string> details, Context context)
        {
            // Ids that are not known yet are written as empty strings rather than omitted, so the
            // keys are always present once there is a context.
            if (details == null || context == null) return;
            details[SessionIdKey] = context.ActiveQvsSessionId ?? "";
            details[AppSessionIdKey] = context.ActiveAppSessionId ?? "";
        }

        /// <summary>
        /// Opts navigation telemetry in or out at runtime. Owned here so the
        /// choice is respected even when the tracker is created lazily.
        /// </summary>
        public static void SetNavigationTracking(bool enabled)
        {
            // Only a change from on to off resets the tracker; turning it on again starts from
            // None with a zero dwell.
            if (_navigationTrackingEnabled && !enabled)
            {
                // Forget the current location so re-enabling does not record a
                // bogus From/DwellMsOnFrom transition across the off/on gap.
                ResetNavigationTrackerIfCreated();
            }
            _navigationTrackingEnabled = enabled;
        }

        /// <summary>
        /// Installs the handler that receives navigation events.
        /// </summary>
        public static void SetNavigationEventPoster(Action<string, IDictionary<string, string>> poster)
        {
            _navigationEventPoster = poster;
        }

        /// <summary>
        /// A null system gives an empty SystemId and no details.
        /// </summary>
        private static void StartTrackApplicationSession(Product productBeingTracked, HostSystem system, ApplicationSession appSession, TelemetryTracker tracker)
        {
            var details = new Dictionary<string, string>
            {
                ["SessionId"] = appSession.ID,
                ["SystemId"] = system?.ID ?? "", 
                ["ProductName"] = productBeingTracked.Name, 
                ["ProductVersion"] = productBeingTracked.Version
            };

            if (system?.Details != null)
            {
                foreach (var pair in system.Details)
                {
                    var dictName = pair.Key;
                    foreach (var kvp in pair.Value)
                    {
                        // Keys are the group name plus the inner key, for example "Display" and
                        // "MonitorCount" give "DisplayMonitorCount". The empty error key gives
                        // just the group name.
                        details.Add(dictName + kvp.Key, kvp.Value);
                    }
                }
            }

            var telemetry = new TelemetryEvent(START, TelemetryEvent.EventType.AppSession, productBeingTracked.Name, details);
            tracker.Track(telemetry);
        }

        /// <summary>
        /// Registering the same instance twice adds no second start event but still makes it the
        /// current session. An empty instance skips the block, and the lookup below then throws and
        /// is logged.
        /// </summary>
        public static void RegisterQvsSession(string sessionInstance, string qvsVersion, License licence = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionInstance))
                {
                    ITracksTelemetry telemetryTracker = GetTelemetryTracker();

                    if (!_activeQVSSessions.ContainsKey(sessionInstance))
                    {
                        // Create QVS session object
                        QvsSession sessionObj = new QvsSession(licence);
                        _activeQVSSessions.Add(sessionInstance, sessionObj);

                        // Progamatically track Qvs session specific information
                        var productBeingTracked = _telemetryContextManager?.CurrentContextDetails?.ActiveAppSession?.Product.Name ?? "";

                        var telemetry = new TelemetryEvent(
                            START,
                            TelemetryEvent.EventType.QvsSession, 
                            productBeingTracked, 
                            new Dictionary<string, string>
                            {
                                ["SessionId"] = sessionObj?.ID,
                                ["QvsVersion"] = qvsVersion,
                                ["QvsLicenceType"] = sessionObj?.Licence?.Type,
                                ["QvsLicenceExpiryTimeStamp"] = sessionObj?.Licence?.ExpiryTimeStamp.ToString()
                            });

                        // The start event is tracked before the context is switched, so it carries
                        // the previous QVS session id.
                        telemetryTracker?.Track(telemetry);
                    }
                }
                // Reset the context manager
                _telemetryContextManager?.UpdateCurrentContext(_activeQVSSessions[sessionInstance]);
                // A new QVS session restarts navigation from None, so dwell is not counted across
                // sessions.
                ResetNavigationTrackerIfCreated();
            }
            catch (Exception e)
            {
                _logger.Error("Unable to register Qvs session", e);
            }
        }

        /// <summary>
        /// Only deregister current QVS session in Context if it is the current one
        /// This prevents a case where, because of multiple threads with simultaneous readers being spawned, this sequence could happen:
        /// readerA is active session id = `1`
        /// readerA registers and updates context to active with session id `1`, 
        /// readerB registers and updates context to active with session id `2` and overwrites the value of active session id,
        /// readerA deregisters and it's active session id of `1` is now removed and reader B's session is now disabled.
        /// 
        /// Note: The below check only addresses the thread issue - reaching this event out of turn will still occur with the minimized/floating pdfs.
        /// </summary>
        public static void DeregisterQvsSession(string sessionInstance)
        {
            try
            {
                ITracksTelemetry telemetryTracker = GetTelemetryTracker();
                // An unknown instance throws here and is logged. The Remove below still runs
                // because it is outside the try.
                var endingSessionId = _activeQVSSessions[sessionInstance].ID;
                // The end event is sent and the context cleared only if this session is still
                // current. Otherwise the instance is just removed from the map.
                if (string.Equals(_telemetryContextManager.CurrentContextDetails.ActiveQvsSession?.ID, endingSessionId, StringComparison.Ordinal))
                {
                    var telemetry = new TelemetryEvent(END, TelemetryEvent.EventType.QvsSession, "TelemetryManager", new Dictionary<string, string>
                    {
                        ["SessionId"] = endingSessionId
                    });

                    telemetryTracker?.Track(telemetry);

                    // Reset the context manager - also handles the case where there are no active qvs sessions
                    _telemetryContextManager?.UpdateCurrentContext(null);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to deregister Qvs session", e);
            }

            _activeQVSSessions.Remove(sessionInstance);
        }

        /// <summary>
        /// Sends an end event for every open QVS session and then for the app session. It then
        /// clears the static state so the next GetTelemetryTracker starts a new app session.
        /// </summary>
        public static void EndTracking()
        {
            try
            {
                ITracksTelemetry telemetryTracker = GetTelemetryTracker();
                var currentlyActiveProduct = _telemetryContextManager?.CurrentContextDetails?.ActiveAppSession?.Product.Name ?? "unknown";

                // Entries are not removed here, so sessions that are still open carry over into
                // the next tracker.
                if (_activeQVSSessions.Count > 0)
                {
                    foreach (var item in _activeQVSSessions)
                    {
                        var telemetry = new TelemetryEvent(END, TelemetryEvent.EventType.QvsSession, currentlyActiveProduct, new Dictionary<string, string>
                        {
                            ["SessionId"] = _activeQVSSessions[item.Key]?.ID
                        });

                        // If this throws, the reset below is skipped and the old tracker remains.
                        telemetryTracker.Track(telemetry);
                    }
                }
                
                // tracking app session end
                var finalTelemetry = new TelemetryEvent(END, TelemetryEvent.EventType.AppSession, currentlyActiveProduct, new Dictionary<string, string>
                {
                    ["SessionId"] = _telemetryContextManager?.CurrentContextDetails?.ActiveAppSession?.ID
                });
                telemetryTracker?.Track(finalTelemetry);

                // Reset TelemetryTracker for re-use
                lazyTracker = null;
                lazyNavigationTracker = null;
                // Navigation has to be opted in again and a poster installed again after each
                // EndTracking.
                _navigationTrackingEnabled = false;
                _navigationEventPoster = null;
                _focusedDocumentId = null;
            }
            catch (Exception e)
            {
                _logger.Error("Unable to deregister Applicaiton session", e);
            }
        }

        private static ApplicationSession GetApplicationSession(string systemId, Product productBeingTracked)
        {
            return new ApplicationSession(productBeingTracked, systemId);
        }

        private static TelemetryContextManager GetTelemetryContextManager(ITelemetryConfiguration config, ApplicationSession appSession)
        {
            return new TelemetryContextManager(
                config,
                appSession);
        }

        private static IRecordsTelemetry GetTelemetryRecorder(IStore store)
        {
            return new TelemetryRecorder(
                store
                );
        }

        /// <summary>
        /// Spaces in the file description become underscores. Without a description the name is
        /// "QVS". The version is the major file version only, for example "7".
        /// </summary>
        private static Product GetProductBeingTracked()
        {
            var productName = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileDescription;
            var productVersion = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart;

            return new Product(productName?.Replace(" ", "_") ?? "QVS", productVersion.ToString());
        }
    }
}
