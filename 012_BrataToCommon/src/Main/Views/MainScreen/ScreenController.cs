/*
 * Connects the requirements model, the configuration manager and the connection manager to the
 * main task pane. The constructor subscribes to connection checks at once, so the offline notice
 * can appear before activation. Activate then binds the model and configuration events when
 * startup succeeded, or unbinds them and shows the startup error when it did not. Each event
 * handler forwards the change to the pane and passes any exception to DebugHelper. Dispose unhooks
 * every subscription and closes the pane's open forms, and does this only once.
 */
using System;
using log4net;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Debugging;
using BrataTo.Common.Events;
using BrataTo.Common.Licensing;
using BrataTo.Common.Model;

namespace BrataTo.Common.Main.Views.MainScreen
{
    public sealed class ScreenController : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ScreenController));

        private readonly QvsTaskPane _mainTaskPane;
        private readonly IRequirementsModel _qvsRequirementsModel;
        private readonly MainRibbon _ribbon;
        private readonly ConfigurationManager _configurationManager;
        private readonly ConnectionManager _connectionManager;
        /// <summary>
        /// Set at the end of Dispose so that the unsubscribing and form closing run at most once,
        /// however often Dispose is called.
        /// </summary>
        private bool disposedValue;

        public ScreenController(
            QvsTaskPane mainTaskPane,
            IRequirementsModel requirementsModel,
            MainRibbon ribbon,
            ConfigurationManager configurationManager,
            ConnectionManager connectionManager)
        {
            _mainTaskPane = mainTaskPane ?? throw new ArgumentNullException(nameof(mainTaskPane));
            _qvsRequirementsModel = requirementsModel ?? throw new ArgumentNullException(nameof(requirementsModel));
            _ribbon = ribbon ?? throw new ArgumentNullException(nameof(ribbon));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            // The connection check is hooked here rather than in AddEvents, so Activate never
            // removes it. Only Dispose detaches it.
            _connectionManager.ConnectionAvailableCheck += OnOnlineStatusCheck;
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        }

        private void OnOnlineStatusCheck(bool canReachConfigurations, System.DateTime expirationTime)
        {
            _logger.Debug($"Online status check event: Can reach configurations={canReachConfigurations}," +
                $"expiration time={expirationTime}");
            // When configurations are reachable, the offline notice is hidden. Otherwise the pane
            // shows the expiration time together with a retry action.
            if (canReachConfigurations)
            {
#pragma warning disable VSTHRD110 // Observe result of async calls
                _mainTaskPane.HideOffline();
#pragma warning restore VSTHRD110 // Observe result of async calls
            }
            else
            {
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
                // Because the retry is typed as Action, the pane invokes it without awaiting the
                // reload. The reload passes no owner window.
                Action retry = async () =>
                {
                    // retry loading configs
                    await _configurationManager.LoadConfigurationsAsync(owner: null);
                };
#pragma warning restore VSTHRD101 // Avoid unsupported async delegates
                _mainTaskPane.ShowOffline(expirationTime, retry);
            }
        }

        private void AddEvents()
        {
            // Check if events are already bound. Could lead to multiple calls.
            RemoveEvents();

            // Each handler stays attached once even when Activate(true) runs repeatedly. For
            // example, on a second call the RemoveEvents above drops the four earlier
            // subscriptions before these four are added again.
            _qvsRequirementsModel.Added += OnRequirementAdded;
            _qvsRequirementsModel.Removed += OnRequirementRemoved;
            _qvsRequirementsModel.Updated += OnRequirementUpdated;
            _configurationManager.OnSelectedConfigurationChanged += OnConfigurationChanged;
        }

        private void RemoveEvents()
        {
            _qvsRequirementsModel.Added -= OnRequirementAdded;
            _qvsRequirementsModel.Removed -= OnRequirementRemoved;
            _qvsRequirementsModel.Updated -= OnRequirementUpdated;
            _configurationManager.OnSelectedConfigurationChanged -= OnConfigurationChanged;
        }

        /// <summary>
        /// Show the main task pane and, on success, bind to model events
        /// so that the screen is updated when appropriate.
        /// </summary>
        public void Activate(bool success)
        {
            _mainTaskPane.Show();
            // The pane is shown in both cases. Only a successful startup wires the events and
            // opens the marking screen.
            if (success)
            {
                AddEvents();
                _mainTaskPane.ShowMarkingScreen();
            }
            else
            {
                // Unbinding here keeps model and configuration events from switching the pane away
                // from the startup error.
                RemoveEvents();
                _mainTaskPane.ShowServerStartupError();
            }
        }
        private bool IsAnalysisScreen()
        {
            // True only while the analysis view is both selected and visible on screen.
            return _mainTaskPane != null && _mainTaskPane.IsAnalysisShown() && _mainTaskPane.IsVisible;
        }
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            try
            {
                // A configuration change sends a visible analysis view back to the marking screen.
                // A marking screen or a hidden pane is left as it is.
                if (IsAnalysisScreen())
                {
                    _mainTaskPane.ShowMarkingScreen();
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged here and not rethrown to whatever raised the event. Every
                // handler in this class does the same.
                DebugHelper.HandleUnknownException(exception, _logger, nameof(OnConfigurationChanged));
            }
        }

        private void OnRequirementAdded(object sender, DocumentRequirementEventArgs e)
        {
            try
            {
                _mainTaskPane.HandleRequirementsAdded(e.DocumentRequirements);
            }
            catch (Exception exception)
            {
                DebugHelper.HandleUnknownException(exception, _logger, nameof(OnRequirementAdded));
            }
        }

        private void OnRequirementRemoved(object sender, DocumentRequirementEventArgs e)
        {
            try
            {
                // If there are no requirements, close the analysis screen
                if (!_qvsRequirementsModel.HasRequirements())
                {
#pragma warning disable VSTHRD110 // Observe result of async calls
                    _mainTaskPane.ShowMarkingScreen();
#pragma warning restore VSTHRD110 // Observe result of async calls
                }
                // This runs after any switch to the marking screen. When the last requirement is
                // removed, the pane therefore handles the removal with marking already shown.
                _mainTaskPane.HandleRequirementsRemoved(e.DocumentRequirements);
            }
            catch (Exception exception)
            {
                DebugHelper.HandleUnknownException(exception, _logger, nameof(OnRequirementRemoved));
            }
        }

        private void OnRequirementUpdated(object sender, DocumentRequirementEventArgs e)
        {
            try
            {
                _mainTaskPane.HandleRequirementsUpdated(e.DocumentRequirements);
            }
            catch (Exception exception)
            {
                DebugHelper.HandleUnknownException(exception, _logger, nameof(OnRequirementUpdated));
            }
        }

        public void Dispose()
        {
            if (!disposedValue)
            {
                // The model and configuration handlers are detached first, then the forms are
                // closed, and the connection-check subscription is removed last.
                RemoveEvents();
                _mainTaskPane.CloseAllOpenForms();
                _connectionManager.ConnectionAvailableCheck -= OnOnlineStatusCheck;
                disposedValue = true;
            }
        }
    }
}
