using System;
using System.Windows.Forms;
using BrataTo.Core;
using BrataTo.Common.Main.Views.MainScreen;
using BrataTo.Common.Templates;
using BrataTo.Common.Model;
using BrataTo.Common.CommonComponents;
using BrataTo.Controls;
using System.Threading.Tasks;
using BrataTo.Common.Configuration;
using BrataTo.Common.Licensing;
using BrataTo.Common.Licensing.LicenseStrategy;
using BrataTo.Telemetry;
using BrataTo.Common.Telemetry;
using BrataTo.Common.RequirementMarking;
using System.ComponentModel;
using BrataTo.Common.Properties;
using BrataTo.Common.Configuration.Permissions;

namespace BrataTo.Common.Main.Views
{
    /// <summary>
    /// Manages one ribbon/document pair
    /// </summary>
    /// <remarks>
    /// <para>Although a ribbon can have multiple contexts, e.g. multiple MS Word documents,
    /// they still share the ribbon instance. Each document has it's own RibbonController
    /// instance that calls the ribbon, so it is the ribbon that differentiates the documents.
    /// Or, put the other way, multiple RibbonControllers may call a ribbon instance simultaneously.</para>
    /// <para>This is the main "entry point"/public API between the main ribbon and the shared code.</para>
    /// <para>RibbonController is disposable, so disposing of one will detach it from its components.
    /// However, if the wrapper application has a separation between the ribbon and the host context,
    /// you may find that your ribbon object stays in the app even after it leaves the task pane. If so,
    /// you won't want to dispose it. Note that disposing a RibbonController will <strong>not</strong>
    /// change the state of the task pane, so make sure you call it's SetBackstageVisible method to
    /// match, unless you're leaving the task pane open.</para>
    /// </remarks>
    public abstract class RibbonController : IDisposable
    {
        /// <summary>
        /// Key under which the registry stores this controller. Destroy looks the controller up by
        /// this value, so it must match the id the registry used when it added the entry.
        /// </summary>
        protected readonly int _contextId;
        protected readonly string _documentId;
        protected readonly IServiceContext _serviceContext;
        protected readonly IWin32Window _owningWindow;
        protected readonly MainRibbon _ribbon;
        protected readonly PerDocumentSettingsModel _settingsModel;
        protected readonly MainUserControlBase _mainUserControl;

        private readonly ConfigurationManager _configurationManager;
        private readonly ConnectionManager _connectionManager;
        private readonly RibbonControllerRegistry _controllerRegistry;
        private readonly IDataCleaningService _cleaningService;
        private readonly QvsTaskPane _taskPane;
        private readonly TemplateAdder _templateAdder;
        private readonly IConfigurationFormFactory _configurationFormFactory;
        private bool _disposedValue;
        private bool _isEarsButtonPressed;
        private bool _isMarkingEnabled = true;
        /// <summary>
        /// Each controller creates its own telemetry client. It is not resolved from the service
        /// context, so disposing that context does not affect it.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        /// <summary>
        /// Whether the background highlighting button should be toggled on.
        /// </summary>
        public bool IsToggleBackgroundButtonPressed => _settingsModel.BackgroundColorEnabled;
        /// <summary>
        /// Whether the task pane is currently set to the markings screen.
        /// </summary>
        public bool IsMarkingEnabled => _isMarkingEnabled;
        /// <summary>
        /// Whether the template-adder form is currently shown.
        /// </summary>
        public bool IsEarsButtonPressed => _isEarsButtonPressed;
        /// <summary>
        /// Whether the currently selected configuration is a local copy of a base config, pending save.
        /// </summary>
        public bool SelectedConfigurationIsModifiedCopy => _configurationManager.SelectedConfiguration?.IsModifiedCopy ?? false;

        /// <summary>
        /// Number of requirements currently marked in the document.
        /// </summary>
        public abstract int MarkedRequirementCount { get; }
        /// <summary>
        /// Marking option provider of this document.
        /// </summary>
        public IMarkingOptionProvider MarkingOptionProvider { get; }
        /// <summary>
        /// Marking eraser of this document.
        /// </summary>
        public IMarkingEraser MarkingEraser { get; }

        /// <summary>
        /// Every dependency comes from the per-document service context, and GetRequired is used
        /// throughout. The controller holds no state of its own beyond the three flags and the
        /// disposal flag.
        /// </summary>
        public RibbonController(int contextId, string documentId, IServiceContext serviceContext)
        {
            _contextId = contextId;
            _documentId = documentId ?? throw new ArgumentNullException(nameof(documentId));
            _serviceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));

            _owningWindow = serviceContext.GetRequired<IWin32Window>();
            _ribbon = serviceContext.GetRequired<MainRibbon>();
            _configurationManager = serviceContext.GetRequired<ConfigurationManager>();
            _connectionManager = serviceContext.GetRequired<ConnectionManager>();
            _controllerRegistry = serviceContext.GetRequired<RibbonControllerRegistry>();
            _cleaningService = serviceContext.GetRequired<IDataCleaningService>();
            _taskPane = serviceContext.GetRequired<QvsTaskPane>();
            _templateAdder = serviceContext.GetRequired<TemplateAdder>();
            _settingsModel = serviceContext.GetRequired<PerDocumentSettingsModel>();
            _mainUserControl = serviceContext.GetRequired<MainUserControlBase>();
            _configurationFormFactory = serviceContext.GetRequired<IConfigurationFormFactory>();
            MarkingOptionProvider = serviceContext.GetRequired<IMarkingOptionProvider>();
            MarkingEraser = serviceContext.GetRequired<IMarkingEraser>();

            // These six subscriptions must stay in step with the six removals in InnerDispose. A
            // handler added here without a matching removal keeps this controller reachable after
            // it is disposed.
            _settingsModel.PropertyChanged += DocumentSettingsModel_PropertyChanged;
            _templateAdder.Closed += TemplateAdder_Closed;
            _mainUserControl.MarkingModeChange += TaskPane_MarkingEnabledChanged;
            _taskPane.Closed += TaskPane_Closed;
            MarkingOptionProvider.OptionsChanged += MarkingOptionProvider_OptionsChanged;
            _cleaningService.BeforeClean += CleaningService_BeforeClean;
        }

        /// <summary>
        /// Closing the pane ends this document's controller.
        /// </summary>
        private void TaskPane_Closed(object sender, object e)
        {
            // Focus and navigation telemetry are recorded before Destroy. Destroy disposes this
            // controller and its service context.
            TelemetryManager.SetFocusedDocument(_documentId);
            _telemetryClient.TrackNavigation(NavigationLocation.Home, null);
            Destroy();
            // The shared ribbon is refreshed after this controller has left the registry, so its
            // controls redraw for the remaining state.
            _ribbon.Refresh();
        }

        private void CleaningService_BeforeClean(object sender, string documentId)
        {
            // The cleaning service is shared, so every controller receives the event. Only the
            // controller whose document id matches exactly (ordinal, case-sensitive) destroys
            // itself.
            if (string.Equals(_documentId, documentId))
            {
                Destroy();
            }
        }

        private void TemplateAdder_Closed(object sender, System.EventArgs e)
        {
            // Clears the pressed state when the template form closes, so the toggle redraws
            // unpressed.
            _isEarsButtonPressed = false;
            _ribbon.Refresh();
        }

        private void TaskPane_MarkingEnabledChanged(object sender, bool isEnabled)
        {
            // The ribbon is refreshed only when the value actually changes. Repeated notifications
            // with the same mode cost nothing.
            if (_isMarkingEnabled != isEnabled)
            {
                _isMarkingEnabled = isEnabled;
                _ribbon.Refresh();
            }
        }

        private void DocumentSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the background flag is mirrored on the ribbon. Other settings changes are
            // ignored here.
            if (e.PropertyName == nameof(PerDocumentSettingsModel.BackgroundColorEnabled))
            {
                _ribbon.RefreshBackgroundToggle();
            }
        }

        private void MarkingOptionProvider_OptionsChanged(object sender, System.EventArgs e)
        {
            _ribbon.RefreshMarkControl();
        }

        /// <summary>
        /// Ribbon entry point when EARS templates are toggled.
        /// </summary>
        public void EarsButtonPressed()
        {
            _isEarsButtonPressed = true;
            _ribbon.Refresh();

            // The template menu is owned by this document's window. Its Closed event resets the
            // pressed flag through TemplateAdder_Closed.
            _templateAdder.ShowTemplateMenu(_owningWindow);
        }

        /// <summary>
        /// Ribbon entry point for background-color toggle. Implemented by child classes.
        /// </summary>
        /// <param name="enabled"></param>
        public abstract void ToggleMarkBackground(bool enabled);

        /// <summary>
        /// Ribbon entry point for export button. Implemented by child classes.
        /// </summary>
        public virtual void Export(IWin32Window owner = null)
        {
            // The base class has no export. Subclasses that put an export button on the ribbon
            // must override this.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ribbon entry point for find button. Implemented in markups only.
        /// </summary>
        public virtual void FindRequirements()
        {
            // The base class has no find. Subclasses must override this before exposing the find
            // button.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ribbon entry point for showing/hiding the backstage.
        /// </summary>
        /// <param name="visible"></param>
        public void SetBackstageVisible(bool visible)
        {
            _taskPane.SetBackstageOpen(visible);
        }

        /// <summary>
        /// Destroys this controller.
        /// </summary>
        public void Destroy()
        {
            // Goes through the registry, which removes the entry and then calls Dispose. A second
            // call for the same context id throws InvalidOperationException, because the entry is
            // already gone.
            _controllerRegistry.DestroyController(_contextId);
        }

        protected virtual void InnerDispose()
        {
            _settingsModel.PropertyChanged -= DocumentSettingsModel_PropertyChanged;
            _templateAdder.Closed -= TemplateAdder_Closed;
            _mainUserControl.MarkingModeChange -= TaskPane_MarkingEnabledChanged;
            _taskPane.Closed -= TaskPane_Closed;
            MarkingOptionProvider.OptionsChanged -= MarkingOptionProvider_OptionsChanged;
            _cleaningService.BeforeClean -= CleaningService_BeforeClean;
            // The service context is disposed last, after every handler on its services has been
            // detached.
            _serviceContext.Dispose();
        }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before InnerDispose runs. A repeated or re-entrant call is therefore
            // a no-op, and a failed InnerDispose is not retried.
            if (!_disposedValue)
            {
                _disposedValue = true;
                InnerDispose();
            }
        }

        /// <summary>
        /// Shows the UserInformation popup.
        /// </summary>
        public void ShowUserInfo(string serverUrl)
        {
            // Without an active licence, the dialog gets only the server URL and no user or pool
            // details.
            if (ConnectionManager.IsLicenseActive)
            {
                var username = ConnectionManager.LicenseInformation.Username;
                // Cloud licences show the tenant from the server data. Any other strategy shows
                // the licence group. The label at the next step follows the same test, so label
                // and value always match.
                var pool = ConnectionManager.LicenseStrategy is CloudLicenseStrategy
                    ? ConnectionManager.ServerData.Tenant
                    : ConnectionManager.LicenseInformation.Group;
                var poolLabel = ConnectionManager.LicenseStrategy is CloudLicenseStrategy
                    ? "Tenant: "
                    : "License Pool: ";
                UserInfo.ShowUserInfo(serverUrl, username, poolLabel, pool, _owningWindow);
            }
            else
            {
                UserInfo.ShowUserInfo(serverUrl, _owningWindow);
            }
        }

        /// <summary>
        /// Whether the user has permission to view the config manager.
        /// </summary>
        public bool HasConfigReadPermission => _configurationManager.HasConfigReadPermissions;
        /// <summary>
        /// Whether the user has permission to save/delete configurations.
        /// </summary>
        public bool HasConfigWritePermission => _configurationManager.HasConfigWritePermissions;

        /// <summary>
        /// Get the ID of the configuration at the specified index in the configuration dropdown list.
        /// </summary>
        public string GetConfigurationId(int index) => _configurationManager.GetConfigurationId(index);

        /// <summary>
        /// Get whether the configuration at the specified index in the configuration dropdown list is a modified copy of a base config.
        /// </summary>
        public bool IsConfigurationAtIndexModified(int index)
        {
            // Out-of-range indexes, for example -1 or Count, answer false instead of throwing.
            if (index < 0 || index >= _configurationManager.LocalConfigurationSummaries.Count)
            {
                return false;
            }
            return _configurationManager.LocalConfigurationSummaries[index].IsModifiedCopy;
        }
        /// <summary>
        /// Get the label of the configuration at the specified index in the configuration dropdown list.
        /// </summary>
        public string GetConfigurationLabel(int index) => _configurationManager.GetConfigurationLabel(index);
        /// <summary>
        /// Number of configurations in the ribbon dropdown list.
        /// </summary>
        public int ConfigurationCount => _configurationManager.LocalConfigurationSummaries.Count;
        /// <summary>
        /// ID of the selected configuration.
        /// </summary>
        public string SelectedConfigurationId => _configurationManager.SelectedConfiguration?.ConfigurationId;
        /// <summary>
        /// ShowUserInfo reads all licence details through this property.
        /// </summary>
        public ConnectionManager ConnectionManager => _connectionManager;

        /// <summary>
        /// User selected a configuration from the ribbon list.
        /// </summary>
        /// <remarks>
        /// <para>PRECONDITION: Call this from within a dropdown_OnAction event handler or
        /// wrap the call in a call to Application.OnTime.</para>
        /// <para>USAGE: While inside a dropdown_OnAction event handler:</para>
        /// <code>
        /// controller.SelectConfigurationAsync( dropdown.SelectedItemID, dropdown.SelectedItemIndex );
        /// </code>
        /// </remarks>
        /// <param name="selectedId">ID of the config that the user selected.</param>
        /// <param name="selectedIndex">Index of the list item that the user selected.</param>
        public async Task SelectConfigurationAsync(
            string selectedId,
            int selectedIndex
        )
        {
            // The finally block redraws the dropdown on every path: confirmed, declined, disabled
            // or throwing. The ribbon then shows the selection the manager actually holds rather
            // than the item the user clicked.
            try
            {
                bool confirm = true;
                // A disabled configuration is never selected. A null MinClientVersion is reported
                // as a damaged configuration; any other value is reported as needing a newer
                // client.
                if (!_configurationManager.GetConfigurationEnabled(selectedIndex))
                {
                    confirm = false;
                    // selectedIndex indexes LocalConfigurationSummaries directly, so the dropdown
                    // items must be in the same order as that list.
                    string minClientVer = _configurationManager.LocalConfigurationSummaries[selectedIndex].MinClientVersion;
                    if (minClientVer == null)
                    {
                        QvsMessageDialog.ShowErrorDialog(
                          Resources.ConfigDamagedText,
                          Resources.ConfigDamagedTitle,
                          owner: _owningWindow
                        );
                    }
                    else
                    {
                        QvsMessageDialog.ShowInfoDialog(
                          string.Format(Resources.ConfigTooNewText, minClientVer),
                          Resources.ConfigTooNewTitle,
                          owner: _owningWindow
                        );
                    }
                }
                else if (_configurationManager.SelectedConfiguration != null &&
                       _configurationManager.SelectedConfiguration.IsModifiedCopy)
                {
                    // Leaving an unsaved modified copy needs confirmation. Closing the dialog
                    // without an answer (null) counts as No.
                    confirm = QvsMessageDialog.ShowWarningYesNoDialog(
                      FormResources.MainRibbon_ConfirmSwitchConfiguration,
                      FormResources.MainRibbon_ConfirmSwitchConfigurationCaption,
                      owner: _owningWindow
                    ) ?? false;
                }

                if (confirm)
                {
                    // Selection is made by id. The index is used only for the enabled check and
                    // the version lookup above.
                    await _configurationManager.SelectConfigAsync(selectedId: selectedId);
                }
            }
            finally
            {
                _ribbon.RefreshConfigDropdown();
            }
        }

        /// <summary>
        /// Create a new config copy, publish it to the server if possible, and save it to disk.
        /// </summary>
        /// <returns>True only if a config copy was saved to disk.</returns>
        public Task<bool> SaveConfigCopyAsync()
            => _configurationManager.PublishConfigCopyAsync(owner: _owningWindow);

        /// <summary>
        /// Publish the current configuration to the server.
        /// </summary>
        /// <returns>True only if the config was published and saved to disk.</returns>
        public Task<bool> SaveConfigurationAsync()
            => _configurationManager.PublishCurrentConfigurationAsync(owner: _owningWindow);

        /// <summary>
        /// Delete the current configuration from the server.
        /// </summary>
        /// <returns>True on success, false on failure to delete.</returns>
        public Task<bool> DeleteConfigurationAsync()
            => _configurationManager.DeleteConfigurationAsync(owner: _owningWindow);

        /// <summary>
        /// Configuration needs to be shown, either in a windows form or in the task pane. Presentation depends on implementation.
        /// </summary>
        public void ShowConfig()
        {
            // With nothing selected, the user gets a prompt instead of the configuration form.
            if (_configurationManager.SelectedConfiguration == null)
            {
                QvsMessageDialog.ShowInfoDialog(
                  Resources.SelectConfigMsg,
                  Resources.BrataTo,
                  owner: _owningWindow
                );
            }
            else if (_configurationFormFactory.Show(_configurationManager, _owningWindow))
            {
                // The dropdown is redrawn only when the form factory reports true.
                _ribbon.RefreshConfigDropdown();
            }
        }

        /// <summary>
        /// Refresh all loaded configurations.
        /// </summary>
        public async Task RefreshConfigurationsAsync()
        {
            try
            {
                // Exceptions from loading propagate to the caller, but the dropdown is redrawn
                // first in finally.
                await _configurationManager.LoadConfigurationsAsync(_owningWindow);
            }
            finally
            {
                _ribbon.RefreshConfigDropdown();
            }
        }
    }
}
