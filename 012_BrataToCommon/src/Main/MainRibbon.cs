/*
 * Connects the Office ribbon to BrataTo. Office loads the ribbon XML through GetCustomUI and then
 * calls Ribbon_Load, which keeps the IRibbonUI needed to invalidate controls. Office then calls
 * the public callbacks by name. The Get* callbacks answer state and label queries by looking up
 * the window's controller in the registry, and they return a fallback value when there is no
 * controller or a lookup fails. The *_OnAction handlers run work inside busy scopes, turn
 * exceptions into dialogs or logs, and invalidate controls so Office queries again. A controller
 * exists only after the main toggle has been pressed on a valid document, so most controls stay
 * disabled until then.
 */
using log4net;
using BrataTo.Analysis;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Controls;
using BrataTo.Common.Controls.Notifications;
using BrataTo.Common.Controls.Help;
using BrataTo.Common.CommonComponents;
using BrataTo.Common.Debugging;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Utils;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Licensing;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using BrataTo.Common.Properties;
using BrataTo.Common.RequirementMarking;
using BrataTo.Controls;
using BrataTo.Controls.WpfControls;
using BrataTo.IdentityManagement;
using Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using System.Linq;
using System.Collections.Generic;
using BrataTo.Core;

namespace BrataTo.Common.Main
{
    /// <summary>
    /// Office finds the callbacks named in the ribbon XML on this object through COM, so the class
    /// and those methods must stay public and COM-visible, and their names must match the XML
    /// attributes exactly.
    /// </summary>
    [ComVisible(true)]
    public sealed class MainRibbon : IRibbonExtensibility
    {
        #region Events
        /// <summary>
        /// Raised only from LogoutButton_OnAction, after the user confirms and the token store has
        /// been cleared.
        /// </summary>
        public event EventHandler LogOut;

        public Func<string, Task<string>> GetServerUrl { get; set; }
        /// <summary>
        /// Must be assigned before the portal button is used; if it is unset, invoking it in
        /// GoToPortal_OnAction throws and the exception ends in that handler's generic exception
        /// path.
        /// </summary>
        public Func<Task> NavigateToPortal { get; set; }
        #endregion Events

        #region Fields

        /// <summary>
        /// One logger is shared by all instances; it receives the errors that the getter callbacks
        /// swallow so they can return a fallback value.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainRibbon));

        /// <summary>
        /// Null until Office calls Ribbon_Load, so every Refresh* method here does nothing before
        /// that.
        /// </summary>
        private IRibbonUI _ribbonUI;
        private readonly ITriggeringWindowService _windowService;
        private readonly ITelemetryRequestManager _telemetryRequestManager;
        private readonly IDataCleaningService _cleaningService;
        private readonly IDocStateChecker _docStateChecker;
        /// <summary>
        /// Supplies the wait scopes around long actions and the redraw scope used by the background
        /// toggle.
        /// </summary>
        private readonly BusyScopeProvider _busyProvider;
        /// <summary>
        /// Maps a ribbon control or context object to its window's controller; a null lookup is
        /// treated everywhere as "BrataTo is not open in this window".
        /// </summary>
        private readonly RibbonControllerRegistry _controllerRegistery;
        private readonly ServerDataFactory _serverDataFactory;

        #region Ribbon Control Ids
        /// <summary>
        /// These IDs must match the ids in the embedded ribbon XML, otherwise InvalidateControl
        /// targets nothing and the control keeps its cached state.
        /// </summary>
        private const string RID_BACKGROUND_TOGGLE = "btnToggleBackground";
        private const string RID_REMOVE_SELECTED_MARKS_BTN = "btnRemoveSelectedMarks";
        private const string RID_USER_LBL = "lblUser";
        private const string RID_GROUP_LBL = "lblGroup";
        private const string RID_CONFIGURATION_DD = "ddConfiguration";
        private const string RID_NUMBER_TERMS_LBL = "lblNumberOfTerms";
        private const string RID_MAIN_TOGGLE = "btnQvsAddIns";
        private const string RID_MARK_SPB = "spbMarkRequirement";
        private const string RID_ADD_MARK_BTN = "btnAddMark";
        private const string RID_ADD_MARK_DIRECT_BTN = "btnAddMarkDirect";
        private const string RID_MARK_OPTION_MNU = "mnuMarkOptions";
        private const string RID_FIND_REQUIREMENTS_BTN = "btnFindRequirements";
        private const string RID_PUBLISH_CONFIGURATION_BTN = "btnPublishConfiguration";
        private const string RID_SAVE_CONFIG_MENU = "saveConfigMenu";
        /// <summary>
        /// Used as the dropdown's selected and item ID whenever no controller is available, so the
        /// selected ID still matches the single placeholder item.
        /// </summary>
        private const string DD_DEFAULT_ID = "default";

        #endregion
        #region External Links

        /// <summary>
        /// The factory is called on every read and nothing here keeps the result, so each
        /// ServerData use below goes back to the factory.
        /// </summary>
        public ServerData ServerData => _serverDataFactory.CreateServerData();

        /// <summary>
        /// Created per ribbon instance and used for navigation, button and dropdown events.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        #endregion External Links

        #endregion // Fields
        #region Initialization

        /// <summary>
        /// telemetryRequestManager is stored without a null check and is only handed to the help
        /// dialog; each other dependency stored in a field is required and throws
        /// ArgumentNullException when null.
        /// </summary>
        public MainRibbon(
            ITelemetryRequestManager telemetryRequestManager,
            IConfigurationFormFactory configurationFormFactory,
            IDataCleaningService cleaningService,
            IDocStateChecker docStateChecker,
            ITriggeringWindowService windowService,
            RibbonControllerRegistry controllerRegistry,
            BusyScopeProvider busyProvider,
            ServerDataFactory serverDataFactory)
        {
            _telemetryRequestManager = telemetryRequestManager;
            _cleaningService = cleaningService ?? throw new ArgumentNullException(nameof(cleaningService));
            _docStateChecker = docStateChecker ?? throw new ArgumentNullException(nameof(docStateChecker));
            _windowService = windowService ?? throw new ArgumentNullException(nameof(windowService));
            _controllerRegistery = controllerRegistry ?? throw new ArgumentNullException(nameof(controllerRegistry));
            _busyProvider = busyProvider ?? throw new ArgumentNullException(nameof(busyProvider));
            _serverDataFactory = serverDataFactory ?? throw new ArgumentNullException(nameof(serverDataFactory));
        }

        #endregion // Initialization
        #region Ribbon Driven Callbacks

        #region Button Callbacks

        /// <summary>
        /// The ribbon XML is an embedded resource named after this class, i.e.
        /// "BrataTo.Common.Main.MainRibbon.xml". ribbonID is ignored, so every ribbon type gets
        /// the same XML. Returning null means no custom UI is loaded.
        /// </summary>
        string IRibbonExtensibility.GetCustomUI(string ribbonID)
        {
            var assembly = typeof(MainRibbon).Assembly;
            string resourceName = typeof(MainRibbon).FullName + ".xml";

            var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                return null;
            }

            // Disposing the StreamReader also closes the resource stream it wraps.
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion //Button Callbacks
        #region Ribbon callbacks

        /// <summary>
        /// Shows the Word-only controls only when the host is Word; any failure to detect the host
        /// hides them instead of breaking the ribbon load.
        /// </summary>
        public bool WordControls_GetVisible(IRibbonControl control)
        {
            try
            {
                return VersionGetter.Instance.OfficeApp.Equals(OfficeApp.WORD);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // The context is ensured outside the try block here and in the other handlers, so a
            // failure at this point is not caught by the handler's own catch.
            GlobalSyncContext.EnsureContext();

            try
            {
                _logger.Debug("Ribbon_Load");

                // The UI reference is stored before the remote fetch starts, so a failure in
                // StartRemoteFetch still leaves the ribbon able to refresh.
                _ribbonUI = ribbonUI;
                NotificationService.Default.StartRemoteFetch();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(Ribbon_Load));
            }
        }

        /// <summary>
        /// Backstage callbacks pass Office's context object directly instead of a ribbon control;
        /// when no controller exists for it, the call does nothing.
        /// </summary>
        public void Backstage_OnShow(object contextObject)
        {
            GlobalSyncContext.EnsureContext();

            var controller = _controllerRegistery.GetController(contextObject);
            controller?.SetBackstageVisible(true);
        }

        public void Backstage_OnHide(object contextObject)
        {
            GlobalSyncContext.EnsureContext();

            var controller = _controllerRegistery.GetController(contextObject);
            controller?.SetBackstageVisible(false);
        }

        public string BrataToTab_GetLabel(IRibbonControl control)
        {
            return "BrataTo";
        }

        /// <summary>
        /// Resolves the window that owns the clicked control so dialogs can be parented to it; on
        /// failure it returns null and dialogs open without an owner.
        /// </summary>
        private IWin32Window GetTriggerWindow(IRibbonControl control)
        {
            try
            {
                return _windowService.GetFromRibbonControl(control);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Pressing the toggle creates a controller for the window only when the active document
        /// passes the state check. Releasing it records a navigation event to Home and destroys the
        /// existing controller, if there is one.
        /// </summary>
        public async Task BrataToToggle_OnAction(IRibbonControl control, bool pressed)
        {
            GlobalSyncContext.EnsureContext();

            // The busy scope covers controller creation or destruction and the final Refresh; it
            // is disposed before the notifications step below runs.
            using (_busyProvider.CreateWaitScope(true))
            {
                try
                {
                    var context = control.Context;

                    if (pressed)
                    {
                        if (_docStateChecker.IsActiveDocumentValid())
                        {
                            await _controllerRegistery.CreateController(context);
                        }
                    }
                    else
                    {
                        _telemetryClient.TrackNavigation(BrataTo.Telemetry.NavigationLocation.Home, null);
                        _controllerRegistery.GetController(context)?.Destroy();
                    }
                }
                catch (Exception ex)
                {
                    // This one HResult gets the "no document available" warning instead of the
                    // generic handler. The return still runs the finally Refresh and disposes the
                    // scope, but it skips the notifications check.
                    if (ex.HResult.Equals(-2146824040))
                    {
                        QvsMessageDialog.ShowWarningDialog(
                            Resources.NoDocumentAvailable,
                            Resources.QvsErrorCaption,
                            owner: GetTriggerWindow(control));
                        return;
                    }
                    else
                    {
                        DebugHelper.HandleUnknownException(ex, _logger, nameof(BrataToToggle_OnAction));
                    }
                }
                finally
                {
                    // Always invalidates the whole ribbon, even after a failure, so the pressed
                    // state, labels and enabled states are queried again from the registry's
                    // current contents.
                    Refresh();
                }
            }
       
            // Checks the registry again because creation is skipped for an invalid document;
            // notifications appear only when a controller really exists after the toggle.
            if (pressed && _controllerRegistery.HasController(control))
            {
                await ShowNotificationsIfUnseenAsync(control); 
            }
        }

        /// <summary>
        /// The toggle's pressed state comes from the registry, not from the last click, so it stays
        /// correct after a failed creation.
        /// </summary>
        public bool BrataToToggle_GetPressed(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(BrataToToggle_GetPressed));

                return false;
            }
        }

        public Bitmap BrataToToggle_GetImage(IRibbonControl control)
        {
            return RibbonResources.BrataToIconImage;
        }

        /// <summary>
        /// The newline splits the label over two lines; it reads "Open" without a controller and
        /// "Close" with one.
        /// </summary>
        public string BrataToToggle_GetLabel(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller == null ? "Open\nBrataTo" : "Close\nBrataTo";
        }

        /// <summary>
        /// With a controller, the controller shows the user info. Without one, the static UserInfo
        /// window is used, but only when ServerData is not null.
        /// </summary>
        public void UserInfoButton_OnAction(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);
            if (controller != null)
            {
                controller.ShowUserInfo(ServerData.ServerUrl);
                return;
            }

            if (ServerData is not null)
            {
                UserInfo.ShowUserInfo(ServerData.ServerUrl);
            }
        }

        public Bitmap UserInfoButton_GetImage(IRibbonControl control)
        {
            return RibbonResources.UserInfoIcon;
        }

        /// <summary>
        /// Read-only configuration controls are enabled only when a controller exists and it
        /// reports read permission.
        /// </summary>
        public bool ConfigReadControls_GetEnabled(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);

                return controller != null && controller.HasConfigReadPermission;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Controls that need write permission are hidden without a controller, without write
        /// permission, or after an error.
        /// </summary>
        public bool WriteRequired_GetVisible(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                return controller != null && controller.HasConfigWritePermission;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        #region Config

        /// <summary>
        /// Office passes the selected index, which the controller turns into a configuration ID.
        /// The selection is awaited before telemetry is recorded, so the telemetry sees the new
        /// selection. The early return when there is no controller leaves the method, so the
        /// Refresh after the using block is skipped.
        /// </summary>
        public async void ConfigurationDropdown_OnAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            GlobalSyncContext.EnsureContext();

            using (_busyProvider.CreateWaitScope(true))
            {
                try
                {
                    var controller = _controllerRegistery.GetController(control);
                    if (controller == null)
                    {
                        return;
                    }

                    var configId = controller.GetConfigurationId(selectedIndex);

                    await controller.SelectConfigurationAsync(configId, selectedIndex);

                    TrackConfigurationChangeTelemetry(control, configId);
                }
                catch (Exception ex)
                {
                    DebugHelper.HandleUnknownException(ex, _logger, nameof(ConfigurationDropdown_OnAction));
                }
            }

            // Runs after the wait scope has been disposed, so the dropdown and dependent controls
            // are queried again with the selection already applied.
            Refresh();
        }

        /// <summary>
        /// Without a controller, the dropdown reports one item, matched by the " " label and the
        /// default ID below, so Office shows a single blank entry instead of an empty list.
        /// </summary>
        public int ConfigurationDropdown_ItemCount(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return controller.ConfigurationCount;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return 1;
        }

        public string ConfigurationDropdown_GetItemLabel(IRibbonControl control, int index)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return controller.GetConfigurationLabel(index);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // A single space is returned instead of an empty string for the placeholder item.
            return " ";
        }

        /// <summary>
        /// Must use the same "{id}_{modified}" format as ConfigurationDropdown_GetItemID, because
        /// Office selects the item whose ID equals this string. For example, ID 42 as a modified
        /// copy gives "42_True", since bool.ToString yields "True" or "False".
        /// </summary>
        public string ConfigurationDropdown_GetSelectedItemID(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return $"{controller.SelectedConfigurationId}_{controller.SelectedConfigurationIsModifiedCopy}";
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return DD_DEFAULT_ID;
        }

        public string ConfigurationDropdown_GetItemID(IRibbonControl control, int index)
        {
            // Fun little thing. Third party gets weird when this ID doesn't change to represent data state changes.
            // So, we make it so.

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    var id = controller.GetConfigurationId(index);
                    var isModified = controller.IsConfigurationAtIndexModified(index);

                    // For example, item 42 has the ID "42_False" until it is modified and
                    // "42_True" afterwards, so its ID changes whenever its modified state changes.
                    return $"{id}_{isModified}";
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return DD_DEFAULT_ID;
        }

        /// <summary>
        /// The dropdown is enabled only while a controller exists for the window.
        /// </summary>
        public bool ConfigurationDropdown_GetEnabled(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// The save menu and the plain save button below are mutually exclusive: the menu shows
        /// when the connection supports access groups, and the button shows when it does not. Both
        /// are hidden without a controller.
        /// </summary>
        public bool SaveConfigMenu_GetVisible(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    // Ribbon getters must return a value immediately, so the async capability
                    // check is waited on synchronously here and in SaveConfigButton_GetVisible.
                    return controller.ConnectionManager.IsAccessGroupsSupported().GetAwaiter().GetResult();
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        public bool SaveConfigButton_GetVisible (IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return !controller.ConnectionManager.IsAccessGroupsSupported().GetAwaiter().GetResult();
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Enabled only for a modified copy, with write permission, whose selected ID is not one of
        /// the built-in configuration IDs from ConfigurationUtil.
        /// </summary>
        public bool btnSaveConfig_GetEnabled(IRibbonControl control)
        {
            // Rebuilds the built-in ID list on each call and compares each ID's ToString
            // case-insensitively, so "ABC" in the list matches a selected ID of "abc" and disables
            // the button.
            bool isDefaultConfigurationId(string configId)
            {
                var defaultConfigurationIds = ConfigurationUtil.GetSeldenoConfigIds().ToList();
                return defaultConfigurationIds.Any(id => string.Equals(id.ToString(), configId, StringComparison.OrdinalIgnoreCase));
            }

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return controller.SelectedConfigurationIsModifiedCopy && controller.HasConfigWritePermission && !isDefaultConfigurationId(controller.SelectedConfigurationId);
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// The dropdown and save controls are invalidated only when SaveConfigurationAsync reports
        /// success, and the configuration list is then reloaded from the controller.
        /// </summary>
        public async void btnSaveConfig_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    // This uses the registry indexer instead of GetController; the null check
                    // below ends the action quietly when nothing is returned.
                    var controller = _controllerRegistery[control];
                    if (controller is not null && await controller.SaveConfigurationAsync())
                    {
                        RefreshConfigDropdown();
                        RefreshSaveConfigurationButton();
                        await controller.RefreshConfigurationsAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(btnSaveConfig_OnAction));
            }
        }

        /// <summary>
        /// The copy control is visible whenever the window has a controller, whether or not the
        /// current configuration can be copied yet.
        /// </summary>
        public bool CopyConfig_GetVisible(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                return controller is not null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// The tooltip tells the user to save first when the selection is a modified copy; it is
        /// empty without a controller or after an error.
        /// </summary>
        public string CopyConfig_GetScreentip(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    return controller.SelectedConfigurationIsModifiedCopy
                        ? "Save Configuration To Assign ID"
                        : "Copy Configuration ID";
                }

                return "";
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return "";
            }
        }

        /// <summary>
        /// Copies the selected configuration ID as text. Clipboard.SetText throws for a null or
        /// empty string, and that exception goes to the generic handler.
        /// </summary>
        public void CopyConfig_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    Clipboard.SetText(controller.SelectedConfigurationId);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(CopyConfig_OnAction));
            }
        }

        /// <summary>
        /// Disabled for a modified copy, matching the supertip that says it has no permanent ID
        /// yet.
        /// </summary>
        public bool CopyConfig_GetEnabled(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                return controller is not null && !controller.SelectedConfigurationIsModifiedCopy;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        public Bitmap CopyConfig_GetImage(IRibbonControl control)
        {
            return RibbonResources.CopyIcon;
        }

        /// <summary>
        /// The supertip includes the actual ID when one can be copied, for example "Copy the
        /// configuration ID to clipboard: 42".
        /// </summary>
        public string CopyConfig_GetSupertip(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    if (controller.SelectedConfigurationIsModifiedCopy)
                    {
                        return "Save the configuration first to generate a permanent ID that can be copied.";
                    }

                    return $"Copy the configuration ID to clipboard: {controller.SelectedConfigurationId}";
                }

                return "Copy the configuration ID to clipboard.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return "Copy the configuration ID to clipboard.";
            }
        }

        /// <summary>
        /// Two wait scopes are open during the refresh: the inner using scope closes first, and the
        /// outer one is disposed in finally even when the refresh throws.
        /// </summary>
        public async void RefreshConfigurations_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            var scope = _busyProvider.CreateWaitScope();

            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    await _controllerRegistery[control].RefreshConfigurationsAsync();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RefreshConfigurations_OnAction));
            }
            finally
            {
                scope.Dispose();
            }
        }

        public Bitmap RefreshConfiguration_GetImage(IRibbonControl control)
        {
            return RibbonResources.RefreshImage;
        }

        public string RefreshConfig_GetSupertip(IRibbonControl control)
        {
            return RibbonResources.RefreshSupertip;
        }

        /// <summary>
        /// The dropdown is invalidated only when the controller reports that the delete happened; a
        /// cancelled or refused delete leaves the ribbon as it is.
        /// </summary>
        public async void DeleteConfiguration_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    if (await _controllerRegistery[control].DeleteConfigurationAsync())
                    {
                        RefreshConfigDropdown();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(DeleteConfiguration_OnAction));
            }
        }

        public Bitmap DeleteConfiguration_GetImage(IRibbonControl control)
        {
            return RibbonResources.DeleteImage;
        }

        public string DeleteConfiguration_GetSupertip(IRibbonControl control)
        {
            return RibbonResources.DeleteSupertip;
        }

        /// <summary>
        /// Publishing needs both a controller and write permission.
        /// </summary>
        public bool PublishConfiguration_GetEnabled(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);

                return controller != null && controller.HasConfigWritePermission;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// After a successful save-as-copy, both the dropdown and the save controls are
        /// invalidated, because the selection and its modified state may both change.
        /// </summary>
        public async void btnSaveCopy_OnAction(IRibbonControl control) 
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    if (await _controllerRegistery[control].SaveConfigCopyAsync())
                    {
                        RefreshConfigDropdown();
                        RefreshSaveConfigurationButton();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(btnSaveCopy_OnAction));
            }
        }
        public Bitmap PublishConfiguration_GetImage(IRibbonControl control)
        {
            return RibbonResources.PublishIcon;
        }

        public string PublishConfiguration_GetSupertip(IRibbonControl control)
        {
            return RibbonResources.PublishSupertip;
        }

        /// <summary>
        /// With write permission, a modified copy shows "Save Configuration" and any other
        /// selection shows "Save Configuration As". Without a controller, without permission, or
        /// after an error, the label is "Save Configuration".
        /// </summary>
        public string PublishConfiguration_GetLabel(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller != null && controller.HasConfigWritePermission)
                {
                    return controller.SelectedConfigurationIsModifiedCopy ? "Save Configuration" : "Save Configuration As";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(PublishConfiguration_GetLabel));
            }

            return "Save Configuration";
        }
        /// <summary>
        /// ShowConfig is skipped when there is no controller; the whole ribbon is invalidated after
        /// it returns.
        /// </summary>
        public void ShowConfig_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _controllerRegistery.GetController(control)?.ShowConfig();
                Refresh();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(ShowConfig_OnAction));
            }
        }

        /// <summary>
        /// This getter has no try block, so an exception from the registry reaches Office.
        /// </summary>
        public bool ShowConfig_GetEnabled(IRibbonControl control)
        {
            return _controllerRegistery.HasController(control);
        }

        public Bitmap ShowConfig_GetImage(IRibbonControl control)
        {
            return RibbonResources.ConfigurationImage;
        }

        /// <summary>
        /// The text depends on write permission: with it the window is described as view and edit,
        /// and without it as view only.
        /// </summary>
        public string ShowConfig_GetSupertip(IRibbonControl control)
        {
            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller is not null)
                {
                    if (controller.HasConfigWritePermission)
                    {
                        return "Open the BrataTo Configuration window to view and edit analysis settings.";
                    }

                    return "Open the BrataTo Configuration window to view analysis settings.";
                }

                return "Open the BrataTo Configuration window.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return "Open the BrataTo Configuration window.";
            }
        }

        /// <summary>
        /// The label follows write permission, "Edit" or "Open", and falls back to "Open
        /// Configuration" without a controller.
        /// </summary>
        public string ShowConfig_GetLabel(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller != null)
                {
                    return controller.HasConfigWritePermission
                        ? "Edit Configuration"
                        : "Open Configuration";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(ShowConfig_GetLabel));
            }

            return "Open Configuration";
        }

        #endregion //Config
        #region Removing

        /// <summary>
        /// Shared enabled rule for the remove controls: enabled only while the window has a
        /// controller.
        /// </summary>
        public bool RemoveMarks_GetEnabled(IRibbonControl control)
        {
            return _controllerRegistery.HasController(control);
        }

        public Bitmap RemoveMarks_GetImage(IRibbonControl control)
        {
            return RibbonResources.RemoveMarkIcon;
        }

        /// <summary>
        /// The mark controls are invalidated only after the wait scope closes and only when the
        /// erase succeeds. A protected item produces the protected-item warning, and a
        /// RemoveRequirementException shows the error window with its message.
        /// </summary>
        public void RemoveSelectedMarks_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _logger.Debug("Remove all marks clicked");

                using (_busyProvider.CreateWaitScope())
                {
                    _controllerRegistery[control].EraseSelectedMarks();
                }

                RefreshMarkControl();
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (RemoveRequirementException ex)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ErrorWindow.ShowError(new RemoveMarksError(), ex.Message);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RemoveSelectedMarks_OnAction));
            }
        }

        public Bitmap RemoveSelectedMarks_GetImage(IRibbonControl control)
        {
            return RibbonResources.RemoveMarkIcon;
        }

        /// <summary>
        /// Marks are erased only when the confirmation returns true; false or null from the dialog
        /// does nothing.
        /// </summary>
        public void RemoveAllMarks_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var result = QvsMessageDialog.ShowQuestionDialog(
                         Resources.RemoveMarksDialogMessage,
                         Resources.RemoveMarksDialogCaption,
                         owner: GetTriggerWindow(control));

                if (result == true)
                {
                    _logger.Debug("Remove all marks executed.");

                    using (_busyProvider.CreateWaitScope())
                    {
                        _controllerRegistery[control].EraseAllMarks();
                    }
                }
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (RemoveRequirementException ex)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ErrorWindow.ShowError(new RemoveMarksError(), ex.Message);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RemoveAllMarks_OnAction));
            }
        }

        public Bitmap RemoveAllMarks_GetImage(IRibbonControl control)
        {
            return RibbonResources.RemoveMarkIcon;
        }

        #endregion // Removing
        #region Marking

        /// <summary>
        /// The whole ribbon is invalidated after the search, so controls that depend on the marks
        /// are queried again.
        /// </summary>
        public void FindRequirements_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _logger.Debug("Find requirements clicked.");

                using (_busyProvider.CreateWaitScope())
                {
                    _controllerRegistery[control].FindRequirements();
                }

                Refresh();
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(FindRequirements_OnAction));
            }
        }

        public Bitmap FindRequirements_GetImage(IRibbonControl control)
        {
            return RibbonResources.RequirementFinderIcon;
        }

        /// <summary>
        /// Telemetry is recorded before the toggle is applied, so the click is counted even if the
        /// change then fails.
        /// </summary>
        public void ToggleBackground_OnAction(IRibbonControl control, bool pressed)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                TrackBackgroundChangeTelemetry(pressed);
                _logger.Debug("Toggle background button clicked");

                // Uses a redraw scope instead of a wait scope while the mark backgrounds are
                // switched.
                using (_busyProvider.CreateRedrawScope())
                {
                    _controllerRegistery[control].ToggleMarkBackground(pressed);
                }
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(ToggleBackground_OnAction));
            }
        }

        /// <summary>
        /// The pressed state is read from the controller, and it is off when there is no
        /// controller.
        /// </summary>
        public bool ToggleBackground_GetPressed(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller is not null && controller.IsToggleBackgroundButtonPressed;
        }

        public bool ToggleBackground_GetEnabled(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }
        }

        public Bitmap ToggleBackground_GetImage(IRibbonControl control)
        {
            return RibbonResources.ToggleBackgroundIcon;
        }

        public Bitmap GoToPortal_GetImage(IRibbonControl control)
        {
            return RibbonResources.CloudIcon;
        }

        /// <summary>
        /// Enabled only when a controller exists and ServerData reports a Cloud server; each check
        /// reads ServerData from the factory again.
        /// </summary>
        public bool GoToPortal_GetEnabled(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control)
                    && ServerData.ServerType == ServerType.Cloud;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns null, not text, when there is no controller or after an error.
        /// </summary>
        public string GoToPortal_GetScreentip(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var controller = _controllerRegistery.GetController(control);
                if (controller != null)
                {
                    return ServerData.ServerType == ServerType.Cloud
                        ? "Open your QRAcloud portal in a web browser."
                        : "This feature is only available to QRAcloud customers.";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(GoToPortal_GetScreentip));
            }

            return null;
        }

        /// <summary>
        /// The server type is checked again at click time; for a non-cloud server the action only
        /// logs a warning and returns without navigating.
        /// </summary>
        public async void GoToPortal_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _logger.Debug("Go to cloud portal clicked");
                var controller = _controllerRegistery.GetController(control);
                if (controller != null)
                {
                    if (ServerData.ServerType != ServerType.Cloud)
                    {
                        _logger.Warn("Go to portal action invoked, but server is not cloud.");
                        return;
                    }

                    using (_busyProvider.CreateWaitScope())
                    {
                        await NavigateToPortal();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(GoToPortal_OnAction));
            }
        }

        /// <summary>
        /// The trigger window is passed to Export so its dialogs can be parented; this handler does
        /// not call EnsureContext.
        /// </summary>
        public void ExportRequirements_OnAction(IRibbonControl control)
        {
            try
            {
                _logger.Debug("Export requirements clicked");

                _controllerRegistery[control].Export(GetTriggerWindow(control));
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(ExportRequirements_OnAction));
            }
        }

        public bool ExportRequirements_GetEnabled(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        public Bitmap ExportRequirements_GetImage(IRibbonControl control)
        {
            return RibbonResources.FileExportIcon;
        }

        /// <summary>
        /// The toggle's displayed state comes from PlaceTemplate_GetPressed, which reads the
        /// controller, not from the pressed value passed to this handler.
        /// </summary>
        public void PlaceTemplate_OnAction(IRibbonControl control, bool pressed)
        {
            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    _controllerRegistery[control].EarsButtonPressed();
                }
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(PlaceTemplate_OnAction));
            }
        }

        public bool PlaceTemplate_GetPressed(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller is not null && controller.IsEarsButtonPressed;
        }

        public bool PlaceTemplate_GetEnabled(IRibbonControl control)
        {
            try
            {
                return _controllerRegistery.HasController(control);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(PlaceTemplate_GetEnabled));
            }

            return false;
        }

        public string PlaceTemplate_GetScreentip(IRibbonControl control)
        {
            return "Select an EARS template to add to your document.";
        }

        public Bitmap PlaceTemplate_GetImage(IRibbonControl control)
        {
            return RibbonResources.TemplateIcon;
        }

        #endregion // Marking
        #region Help

        /// <summary>
        /// The help event is tracked before the dialog opens; the request manager passed in may be
        /// the one the constructor stored without a null check.
        /// </summary>
        public void HelpButton_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                TrackHelpTelemetry();
                QVSHelpDialog.Show(_telemetryRequestManager, GetTriggerWindow(control));
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(HelpButton_OnAction));
            }
        }

        public Bitmap HelpButton_GetImage(IRibbonControl control)
        {
            return RibbonResources.HelpIcon;
        }

        /// <summary>
        /// Tracks the click first, then awaits the notifications window parented to the trigger
        /// window.
        /// </summary>
        public async void WhatsNewButton_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "RibbonWhatsNewButton");

                await NotificationsWindow.OpenAsync(GetTriggerWindow(control));
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(WhatsNewButton_OnAction));
            }
        }

        /// <summary>
        /// The predicate is passed, not its result, so the notifications window can ask again
        /// whether BrataTo is still open when it decides to show. Errors are only logged, so they
        /// never undo the toggle.
        /// </summary>
        private async Task ShowNotificationsIfUnseenAsync(IRibbonControl control)
        {
            try
            {
                await NotificationsWindow.ShowIfUnseenAsync(GetTriggerWindow(control), () => _controllerRegistery.HasController(control));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to show the notifications when opening BrataTo", ex);
            }
        }

        public Bitmap WhatsNewButton_GetImage(IRibbonControl control)
        {
            return RibbonResources.OpenInNewIcon;
        }

        #endregion Help
        #region Data Management

        /// <summary>
        /// With a controller, enabled follows the license's IsLicenseActive. Without one, it is
        /// enabled when a refresh token is stored: a non-empty token gives true, and null or empty
        /// gives false.
        /// </summary>
        public bool LogoutButton_GetEnabled(IRibbonControl control)
        {
            return _controllerRegistery.GetController(control)?.ConnectionManager.LicenseInformation.IsLicenseActive
                   ?? !string.IsNullOrEmpty(TokenStore.Refresh);
        }


        /// <summary>
        /// The confirmation dialog is told whether the selection is an unsaved modified copy, false
        /// when there is no controller.
        /// </summary>
        public void LogoutButton_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var controller = _controllerRegistery.GetController(control);
                var confirmLogout = new OkCancelDialog(
                    new LogoutConfirmation(controller?.SelectedConfigurationIsModifiedCopy ?? false),
                    "Confirm Logout");

                HostWindowProvider.CenterOnHost(confirmLogout, GetTriggerWindow(control));

                if (confirmLogout.ShowDialog() == true)
                {
                    // Tokens are cleared before LogOut is raised, so handlers already see the
                    // logged-out state; the ribbon is then invalidated.
                    TokenStore.Clear();

                    LogOut?.Invoke(this, EventArgs.Empty);

                    Refresh();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(LogoutButton_OnAction));
            }
        }

        public Bitmap LogoutButton_GetImage(IRibbonControl control)
        {
            return RibbonResources.LogoutIcon;
        }

        /// <summary>
        /// Asks for confirmation only when the cleaning service finds BrataTo data in this context;
        /// otherwise an information dialog says nothing was found.
        /// </summary>
        public void RemoveDataButton_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                var context = control.Context;

                if (_cleaningService.HasData(context))
                {
                    var result = QvsMessageDialog.ShowQuestionDialog(
                        Resources.ClearDataConfirmationDialogMessage,
                        Resources.ClearDataConfirmationDialogCaption,
                        owner: GetTriggerWindow(control));

                    if (result == true)
                    {
                        _logger.Debug("Clear all BrataTo data executed.");

                        using (_busyProvider.CreateWaitScope())
                        {
                            _cleaningService.CleanData(context);
                        }

                        // The whole ribbon is invalidated after cleaning, because removed data can
                        // change the state of controls.
                        this.Refresh();
                    }
                }
                else
                {
                    QvsMessageDialog.ShowInfoDialog(Resources.ClearDataNotFoundDialogMessage,
                        Resources.ClearDataNotFoundDialogCaption,
                        owner: GetTriggerWindow(control));
                }
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RemoveDataButton_OnAction));
            }
        }

        public Bitmap RemoveDataButton_GetImage(IRibbonControl control)
        {
            return RibbonResources.RemoveMarkIcon;
        }

        #endregion // Data Management

        #endregion

        #endregion // Ribbon Click Handling
        #region GUI Updater

        /// <summary>
        /// Invalidates every control so Office calls all Get* callbacks again. It is a no-op before
        /// Ribbon_Load, and it swallows any exception from Invalidate.
        /// </summary>
        public void Refresh()
        {
            try
            {
                _ribbonUI?.Invalidate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refreshes only the marking controls: the split button, the add buttons, the option menu,
        /// the ten option entries addOption0 to addOption9, and the requirement finder buttons. An
        /// option control not listed here keeps its cached state until a full Refresh.
        /// </summary>
        public void RefreshMarkControl()
        {
            if (_ribbonUI is not null)
            {
                _ribbonUI.InvalidateControl(RID_MARK_SPB);
                _ribbonUI.InvalidateControl(RID_ADD_MARK_BTN);
                _ribbonUI.InvalidateControl(RID_ADD_MARK_DIRECT_BTN);

                _ribbonUI.InvalidateControl(RID_MARK_OPTION_MNU);
                _ribbonUI.InvalidateControl("addOption0");
                _ribbonUI.InvalidateControl("addOption1");
                _ribbonUI.InvalidateControl("addOption2");
                _ribbonUI.InvalidateControl("addOption3");
                _ribbonUI.InvalidateControl("addOption4");
                _ribbonUI.InvalidateControl("addOption5");
                _ribbonUI.InvalidateControl("addOption6");
                _ribbonUI.InvalidateControl("addOption7");
                _ribbonUI.InvalidateControl("addOption8");
                _ribbonUI.InvalidateControl("addOption9");

                _ribbonUI.InvalidateControl(RID_FIND_REQUIREMENTS_BTN);
                _ribbonUI.InvalidateControl("btnFindRequirementsMenu");
            }
        }

        /// <summary>
        /// Invalidating the dropdown makes Office query its item count, labels, item IDs and
        /// selected ID again.
        /// </summary>
        public void RefreshConfigDropdown()
        {
            this._ribbonUI?.InvalidateControl(RID_CONFIGURATION_DD);
        }

        /// <summary>
        /// Covers both save variants, because only one of them is visible depending on access-group
        /// support.
        /// </summary>
        public void RefreshSaveConfigurationButton()
        {
            this._ribbonUI?.InvalidateControl(RID_PUBLISH_CONFIGURATION_BTN);
            this._ribbonUI?.InvalidateControl(RID_SAVE_CONFIG_MENU);
        }

        public void RefreshBackgroundToggle()
        {
            this._ribbonUI?.InvalidateControl(RID_BACKGROUND_TOGGLE);
        }

        #endregion // GUI Updater
        #region Dialogs

        /// <summary>
        /// Static, so any caller can show the warning; both the message and the title are formatted
        /// with the item name, and a null exception throws ArgumentNullException before any dialog
        /// opens.
        /// </summary>
        public static void ShowProtectedDialog(ProtectedItemException exception, IWin32Window window = null)
        {
            if (exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            QvsMessageDialog.ShowWarningDialog(
                string.Format(Resources.ProtectedItemDialogMessage, exception.ItemName),
                string.Format(Resources.ProtectedItemDialogTitle, exception.ItemName),
                owner: window);
        }

        #endregion // Dialogs
        #region Marking Helpers
        /// <summary>
        /// Marking needs a controller, marking enabled on that controller, and an available best
        /// option.
        /// </summary>
        public bool MarkingControl_GetEnabled(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller != null && controller.IsMarkingEnabled && controller.HasBestOption();
        }

        /// <summary>
        /// The finder is enabled only at three or more marked requirements: two marks gives false
        /// and three gives true.
        /// </summary>
        public bool FindRequirements_GetEnabled(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller != null && controller.MarkedRequirementCount >= 3;
        }

        /// <summary>
        /// Uses the same rule as FindRequirements_GetEnabled, so the text always agrees with the
        /// button state.
        /// </summary>
        public string FindRequirements_GetSupertip(IRibbonControl control)
        {
            if (FindRequirements_GetEnabled(control))
            {
                return "Requirement finder aids in identifying potentially unmarked requirements.";
            }

            return "Please mark at least 3 requirements for requirement finder to be enabled. Requirement finder can be used as an aid in identifying potentially unmarked requirements.";
        }

        public bool MarkContextMenu_IsVisible(IRibbonControl control)
        {
            return _controllerRegistery.GetController(control) is not null;
        }

        /// <summary>
        /// Multi-option and direct are exclusive when a controller exists. A count of 3 shows the
        /// menu, and a count of 1 shows the direct button. A count of 0 shows neither.
        /// </summary>
        public bool MarkMenu_IsMultiOption(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller is not null && controller.GetMarkOptionCount() > 1;
        }

        /// <summary>
        /// Without a controller, this returns true, so the direct button stays the visible variant.
        /// </summary>
        public bool MarkMenu_IsDirect(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);

            return controller is null || controller.GetMarkOptionCount() == 1;
        }

        public Bitmap MarkMenu_GetImage(IRibbonControl control)
        {
            return RibbonResources.AddIcon;
        }

        /// <summary>
        /// The context menu entry runs the controller's best mark option, then invalidates the mark
        /// controls.
        /// </summary>
        public void MarkMenuContext_OnAction(IRibbonControl control)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                using (_busyProvider.CreateWaitScope())
                {
                    _controllerRegistery[control].ExecuteBestMarkOption();
                }

                RefreshMarkControl();
            }
            catch (ProtectedItemException protectedExc)
            {
                var owner = _windowService.GetFromRibbonControl(control);

                ShowProtectedDialog(protectedExc, owner);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(MarkMenuContext_OnAction));
            }
        }

        /// <summary>
        /// The option index comes from the control's Tag; label and tooltip use the registry
        /// indexer, not GetController.
        /// </summary>
        public string MarkMenu_OptionLabel(IRibbonControl control)
        {
            return _controllerRegistery[control].GetMarkOptionLabel(GetOptionIndex(control));
        }

        public string MarkMenu_OptionScreentip(IRibbonControl control)
        {
            return _controllerRegistery[control].GetMarkOptionTooltip(GetOptionIndex(control));
        }

        /// <summary>
        /// Shows an option only when its index is below the option count: with 3 options, tags 0, 1
        /// and 2 are visible and tags 3 and up are hidden.
        /// </summary>
        public bool MarkMenu_OptionVisible(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);
            var index = GetOptionIndex(control);

            return controller is not null && controller.GetMarkOptionCount() > index;
        }

        public bool MarkMenu_OptionEnabled(IRibbonControl control)
        {
            var controller = _controllerRegistery.GetController(control);
            var index = GetOptionIndex(control);

            return controller is not null && controller.GetMarkOptionEnabled(index);
        }

        /// <summary>
        /// Has no EnsureContext call and no try/catch, so an exception from the option or from
        /// parsing the Tag reaches Office; the mark controls are invalidated after the wait scope
        /// closes.
        /// </summary>
        public void MarkMenu_OptionAdd(IRibbonControl control)
        {
            using (_busyProvider.CreateWaitScope())
            {
                var index = GetOptionIndex(control);
                _controllerRegistery[control].ExecuteSelectedMarkOption(index);
            }

            RefreshMarkControl();
        }

        /// <summary>
        /// The Tag must be a decimal integer such as "3". int.Parse throws ArgumentNullException
        /// for a null Tag and FormatException for any other text.
        /// </summary>
        private int GetOptionIndex(IRibbonControl control)
        {
            return int.Parse(control.Tag);
        }

        #endregion Marking Helpers
        #region Telemetry

        /// <summary>
        /// Records the dropdown's current item count and the selected ID. IsDefaultConfig is "True"
        /// only when selectedId is exactly "-1". A null selectedId throws inside the dictionary
        /// initializer and is logged as a warning instead of being tracked.
        /// </summary>
        private void TrackConfigurationChangeTelemetry(IRibbonControl control, string selectedId)
        {
            try
            {
                var configId = ConfigurationDropdown_GetSelectedItemID(control);
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Dropdown_Change, "ConfigurationDropdown", new Dictionary<string, string>
                {
                    { "AvailableConfigsCount", ConfigurationDropdown_ItemCount(control).ToString() },
                    { "SelectedConfigId", selectedId},
                    { "IsDefaultConfig", selectedId.Equals("-1").ToString()}
                });
            }
            catch(Exception exc)
            {
                _logger.Warn("Problem populating telemtry tracking details", exc);
            }
            
        }

        /// <summary>
        /// The pressed value is sent as "True" or "False" under
        /// IsRequirementBackgroundColorEnabled.
        /// </summary>
        private void TrackBackgroundChangeTelemetry(bool pressed)
        {
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "qvsRibbonToggleBackgroundButton_Click", new Dictionary<string, string>
                {
                    { "IsRequirementBackgroundColorEnabled", pressed.ToString() },
                });
        }

        /// <summary>
        /// Sends a button-click event with no extra properties.
        /// </summary>
        private void TrackHelpTelemetry()
        {
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "RibbonHelpButton");
        }

        #endregion Telemetry
    }
}
