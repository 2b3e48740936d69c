/*
 * Keeps the configuration list the UI shows and the selected configuration in step with the
 * server. The constructor selects the first built-in configuration. LoadConfigurationsAsync then
 * refreshes the server summaries and decides whether the selection survives. A change of selection
 * made through SetSelectedConfiguration rebuilds the local summary list before raising
 * OnSelectedConfigurationChanged. Saving, saving as and deleting call the server, then reload the
 * list and reselect, so index lookups such as GetConfigurationId refer to the list as last
 * rebuilt. Save as reopens its prompt until the name passes validation or the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Analysis;
using BrataTo.Common.Events;
using BrataTo.Common.Licensing;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using BrataTo.IdentityManagement;
using log4net;

namespace BrataTo.Common.Configuration.Permissions
{
    /// <summary>
    /// The session's configurations: the built-in ones, the server's, and the modified copy of the
    /// selected one; the selection; saving, saving as and deleting on the server; the example
    /// phrases; and the configuration permissions of the licence.
    /// </summary>
    public sealed class ConfigurationManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationManager));
        /// <summary>
        /// Upper bound on a save-as name, checked by ValidateName on the name AskName has already
        /// trimmed.
        /// </summary>
        private const int MAX_NAME_LENGTH = 260;

        private readonly ConnectionManager _connectionManager;
        private readonly ConfigurationNameValidator _nameValidator;
        private readonly List<BrataToConfiguration> _builtInConfigurations;
        /// <summary>
        /// The last list read from the server. A failed read leaves the previous content, because
        /// neither catch block resets it.
        /// </summary>
        private List<BrataToConfigurationSummary> _serverSummaries = new List<BrataToConfigurationSummary>();
        /// <summary>
        /// The list behind GetConfigurationId, GetConfigurationLabel and
        /// GetConfigurationEnabled(int). UpdateLocalSummaries rebuilds it whenever the server list
        /// or the selection changes.
        /// </summary>
        private List<BrataToConfigurationSummary> _localSummaries = new List<BrataToConfigurationSummary>();

        public event EventHandler<ConfigurationEventArgs> OnSelectedConfigurationChanged;

        public BrataToConfiguration SelectedConfiguration { get; private set; }

        public JsonArray ExamplePhrases { get; private set; } = new JsonArray();

        /// <summary>Built-in, then server configurations; a modified copy follows its original.</summary>
        public IReadOnlyList<BrataToConfigurationSummary> LocalConfigurationSummaries => _localSummaries;

        /// <summary>
        /// Both permission checks read false when the licence carries no permissions object.
        /// </summary>
        public bool HasConfigReadPermissions => _connectionManager.LicenseInformation.Permissions?.HasConfigurationReadPermission ?? false;

        public bool HasConfigWritePermissions => _connectionManager.LicenseInformation.Permissions?.HasConfigurationWritePermission ?? false;

        /// <summary>
        /// Each access reads the connection manager's current ServerClient instead of holding one.
        /// </summary>
        private ServerClient Client => _connectionManager.ServerClient;

        public ConfigurationManager(ConnectionManager connectionManager, ConfigurationNameValidator nameValidator)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            // A null validator is replaced by a default one instead of being rejected.
            _nameValidator = nameValidator ?? new ConfigurationNameValidator();
            _builtInConfigurations = ConfigurationUtil.GetSeldenoConfigs().ToList();
            // With no built-in configurations the default configuration is selected, so the
            // selection is not null after construction.
            SelectedConfiguration = _builtInConfigurations.FirstOrDefault() ?? BrataToConfiguration.Default;
            // At this point the list holds only the built-in configurations;
            // LoadConfigurationsAsync adds the server's.
            UpdateLocalSummaries();
        }

        /// <summary>
        /// Reads the server's configuration list. The selection stays, at the server's version, when
        /// it still exists; else the first built-in configuration is selected, as it is when the
        /// server's new version of the selection is disabled. An unreachable server leaves the
        /// built-in ones and reports the connection as lost.
        /// </summary>
        public async Task LoadConfigurationsAsync(IWin32Window owner = null)
        {
            try
            {
                // A null answer from the server counts as an empty list.
                _serverSummaries = await Client.GetConfigurationSummariesAsync() ?? new List<BrataToConfigurationSummary>();
                _connectionManager.ReportConnection(true);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                _logger.Warn("The server's configurations could not be read", ex);
                _connectionManager.ReportConnection(false);
            }
            catch (Exception ex)
            {
                _logger.Error("The server's configurations could not be read", ex);
                QvsMessageDialog.ShowErrorDialog(ex.Message, Resources.BrataTo, owner);
            }

            // Which case applies, for a server configuration selected at version 3. If the server
            // no longer lists it, the first built-in is selected. If it lists version 4 with a
            // minimum client version above ours, the first built-in is also selected. If version 4
            // is usable, it is fetched. At version 3, the selection stays and only the list is
            // rebuilt. A built-in, or a modified copy whose original is still listed, is always
            // kept.
            var selected = SelectedConfiguration;
            var summary = _serverSummaries.FirstOrDefault(s => s.ConfigurationId == selected.ConfigurationId);
            if (IsBuiltIn(selected.ConfigurationId) || (selected.IsModifiedCopy && summary != null))
            {
                // The selection is kept as it is, and no change event is raised.
                UpdateLocalSummaries();
            }
            else if (summary == null || (summary.ConfigurationVersion != selected.Summary.ConfigurationVersion && !GetConfigurationEnabled(summary)))
            {
                SetSelectedConfiguration(_builtInConfigurations.FirstOrDefault() ?? BrataToConfiguration.Default);
            }
            else if (summary.ConfigurationVersion != selected.Summary.ConfigurationVersion)
            {
                // Goes through SetSelectedConfiguration, so listeners get the change event for the
                // newer version.
                await SelectConfigAsync(summary.ConfigurationId);
            }
            else
            {
                UpdateLocalSummaries();
            }
        }

        public async Task GetExamplePhrasesAsync()
        {
            try
            {
                // The resource must parse to a JSON array; any other JSON value gives an empty
                // array, and a failure keeps the previous phrases.
                ExamplePhrases = JsonNode.Parse(await Client.GetResourceAsync(ServerClient.EXAMPLES_SUFFIX)) as JsonArray ?? new JsonArray();
            }
            catch (Exception ex)
            {
                _logger.Warn("The example phrases could not be read", ex);
            }
        }

        public void SetSelectedConfiguration(BrataToConfiguration configuration)
        {
            // The list is rebuilt before the event fires, so handlers already see the new
            // selection in LocalConfigurationSummaries.
            SelectedConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            UpdateLocalSummaries();
            OnSelectedConfigurationChanged?.Invoke(this, new ConfigurationEventArgs(configuration));
        }

        /// <summary>
        /// Selects the saved configuration with this id; a modified copy is dropped.
        /// </summary>
        public async Task SelectConfigAsync(string selectedId)
        {
            // A built-in id is resolved locally without a server call; any other id is fetched
            // from the server.
            var configuration = _builtInConfigurations.FirstOrDefault(c => c.ConfigurationId == selectedId)
                ?? await Client.GetConfigurationAsync(selectedId);
            SetSelectedConfiguration(configuration);
        }

        /// <summary>
        /// Indexes into the list as last rebuilt; an index outside it throws as any List index
        /// does.
        /// </summary>
        public string GetConfigurationId(int index) => _localSummaries[index].ConfigurationId;

        public string GetConfigurationLabel(int index) => _localSummaries[index].ConfigurationDisplayName;

        /// <summary>
        /// A server configuration can be used by a client at least as new as its minimum version;
        /// one without a minimum version is damaged.
        /// </summary>
        public bool GetConfigurationEnabled(int index) => GetConfigurationEnabled(_localSummaries[index]);

        private bool GetConfigurationEnabled(BrataToConfigurationSummary summary)
        {
            // Modified copies and built-in configurations are always usable.
            if (summary.IsModifiedCopy || IsBuiltIn(summary.ConfigurationId))
            {
                return true;
            }
            // Example: minimum "2.1" and client "2.3.0" give 2.1 <= 2.3.0, so it is enabled. If
            // either version is missing or unparsable, it is disabled.
            return Version.TryParse(summary.MinClientVersion, out var minimum)
                && Version.TryParse(Client.HttpClientManager.ClientVersion, out var client)
                && minimum <= client;
        }

        /// <summary>
        /// Saves the selected configuration on the server under a new name the user gives, shared
        /// with the access groups the user picks; the copy is then selected.
        /// </summary>
        public async Task<bool> PublishConfigCopyAsync(IWin32Window owner)
        {
            var selected = SelectedConfiguration;
            if (selected == null)
            {
                return false;
            }
            // Groups are fetched only when the server supports them. Otherwise the prompt hides
            // the list and the plain save call is used.
            bool accessGroupsSupported = await Client.IsAccessGroupsSupported();
            var accessGroups = accessGroupsSupported ? (await Client.GetAccessGroupsAsync()).ToList() : new List<AccessGroup>();
            // Refreshes the used names once before prompting, so every round of validation checks
            // against the current names.
            await _nameValidator.RefreshUsedNamesAsync();

            Tuple<string, List<AccessGroup>> answer;
            string error = null;
            // Each rejected name reopens the prompt showing the error; cancelling returns false
            // with nothing saved.
            do
            {
                answer = AskName(owner, selected.ConfigurationName, accessGroups, error);
                if (answer == null)
                {
                    return false;
                }
                error = ValidateName(answer.Item1);
            }
            while (error != null);

            // The deep clone leaves the selected configuration untouched. Dropping id and version
            // means the copy carries none of the original's identity.
            var data = (JsonObject)selected.ConfigData.DeepClone();
            data["configurationName"] = answer.Item1;
            data.Remove("configurationId");
            data.Remove("configurationVersion");
            var copy = new BrataToConfiguration(data);

            BrataToConfiguration saved;
            try
            {
                saved = accessGroupsSupported
                    ? await Client.SaveConfigurationWithAccessGroupsAsync(copy, answer.Item2)
                    : await Client.SaveConfigurationAsync(copy);
            }
            catch (Exception ex) when (IsServerRefusal(ex))
            {
                ShowSaveError(ex, owner);
                return false;
            }

            // Reloading first puts the new configuration into _serverSummaries. There it can be
            // found by name, ignoring case, when the save answer has no id.
            await LoadConfigurationsAsync(owner);
            var savedId = saved?.ConfigurationId
                ?? _serverSummaries.FirstOrDefault(s => string.Equals(s.ConfigurationName, answer.Item1, StringComparison.OrdinalIgnoreCase))?.ConfigurationId;
            if (savedId != null)
            {
                await SelectConfigAsync(savedId);
            }
            // The success message appears even when no id was found and the selection stayed
            // unchanged.
            QvsMessageDialog.ShowSuccessDialog(string.Format(Resources.ConfigSavedAsMessage, answer.Item1), Resources.BrataTo, owner: owner);
            return true;
        }

        /// <summary>
        /// Saves the selected modified copy on the server as a new version of its configuration.
        /// </summary>
        public async Task<bool> PublishCurrentConfigurationAsync(IWin32Window owner)
        {
            var selected = SelectedConfiguration;
            // Only a modified copy can be published; anything else returns false without a
            // message.
            if (selected == null || !selected.IsModifiedCopy)
            {
                return false;
            }
            // A modified copy keeps its original's id, so a modified built-in is caught here and
            // refused.
            if (IsBuiltIn(selected.ConfigurationId))
            {
                QvsMessageDialog.ShowInfoDialog(Resources.ReadOnlyConfigMessage, Resources.BrataTo, owner: owner);
                return false;
            }

            BrataToConfiguration saved;
            try
            {
                saved = await ((IConfigurationUpdateService)Client).UpdateConfigurationAsync(selected);
            }
            catch (Exception ex) when (IsServerRefusal(ex))
            {
                ShowSaveError(ex, owner);
                return false;
            }

            await LoadConfigurationsAsync(owner);
            // Reselecting from the server replaces the modified copy with the saved version. The
            // copy's own id is the fallback when the answer has none.
            await SelectConfigAsync(saved?.ConfigurationId ?? selected.ConfigurationId);
            // Read after reselecting, so the message names the saved version.
            QvsMessageDialog.ShowSuccessDialog(string.Format(Resources.SavesMessage, SelectedConfiguration.ConfigurationDisplayName), Resources.BrataTo, owner: owner);
            return true;
        }

        /// <summary>
        /// Deletes the selected configuration from the server after the user confirms; built-in
        /// configurations and modified copies cannot be deleted.
        /// </summary>
        public async Task<bool> DeleteConfigurationAsync(IWin32Window owner)
        {
            var selected = SelectedConfiguration;
            // Only an unmodified server configuration can be deleted.
            if (selected == null || selected.IsModifiedCopy || IsBuiltIn(selected.ConfigurationId))
            {
                QvsMessageDialog.ShowInfoDialog(Resources.ReadOnlyConfigMessage, Resources.BrataTo, owner: owner);
                return false;
            }
            // Counts built-in and server entries but not the modified copy. With one built-in and
            // one server configuration the count is 2, so the delete may go ahead.
            if (_localSummaries.Count(s => !s.IsModifiedCopy) <= 1)
            {
                QvsMessageDialog.ShowErrorDialog(Resources.NotEnoughConfigsToDeleteError, Resources.BrataTo, owner);
                return false;
            }
            if (QvsMessageDialog.ShowWarningYesNoDialog($"Delete the configuration {selected.ConfigurationDisplayName} from the server?", Resources.BrataTo, owner: owner) != true)
            {
                return false;
            }

            bool deleted;
            try
            {
                deleted = await Client.DeleteConfigurationAsync(selected.ConfigurationId);
            }
            catch (Exception ex) when (IsServerRefusal(ex))
            {
                QvsMessageDialog.ShowErrorDialog(ex.Message, Resources.BrataTo, owner);
                return false;
            }
            // The reload no longer finds the deleted selection, so it falls back to the first
            // built-in configuration.
            if (deleted)
            {
                await LoadConfigurationsAsync(owner);
            }
            return deleted;
        }

        private string ValidateName(string name)
        {
            // The checks run in this order, and the first failure's message is shown in the next
            // prompt; null means the name is valid.
            if (_nameValidator.IsEmpty(name))
            {
                return Resources.EmptyNameError;
            }
            if (name.Length > MAX_NAME_LENGTH)
            {
                return Resources.ConfigNameLengthMessage;
            }
            if (_nameValidator.IsReservedName(name))
            {
                return string.Format(Resources.ReservedNameError, name);
            }
            // Server names are compared ignoring case, so "Review" clashes with an existing
            // "review".
            if (_nameValidator.IsUsedName(name)
                || _serverSummaries.Any(s => string.Equals(s.ConfigurationName, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Resources.UnavailableNameError;
            }
            return null;
        }

        /// <summary>
        /// Ids are compared ignoring case.
        /// </summary>
        private bool IsBuiltIn(string configurationId) =>
            _builtInConfigurations.Any(c => string.Equals(c.ConfigurationId, configurationId, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// These exceptions count as refusals that the caller reports to the user; any others
        /// propagate.
        /// </summary>
        private static bool IsServerRefusal(Exception ex) =>
            ex is ReadOnlyException || ex is AuthorizationException || ex is AuthenticationException
            || ex is TokenInvalidException || ex is HttpRequestException;

        private static void ShowSaveError(Exception ex, IWin32Window owner)
        {
            _logger.Error("Saving the configuration failed", ex);
            // A read-only refusal shows the resource message; any other refusal shows the
            // exception's own text.
            QvsMessageDialog.ShowErrorDialog(ex is ReadOnlyException ? Resources.ReadOnlyConfigMessage : ex.Message, Resources.BrataTo, owner);
        }

        private void UpdateLocalSummaries()
        {
            // Built-in configurations come first, then the server's in the order the server gave.
            var summaries = _builtInConfigurations.Select(c => c.Summary).Concat(_serverSummaries).ToList();
            var selected = SelectedConfiguration;
            if (selected != null && selected.IsModifiedCopy)
            {
                // The copy shares its original's id and is inserted right after it: [A, B, C] with
                // a copy of B gives [A, B, B*, C]. If the original is not found, the copy goes at
                // the end.
                int original = summaries.FindIndex(s => s.ConfigurationId == selected.ConfigurationId);
                summaries.Insert(original < 0 ? summaries.Count : original + 1, selected.Summary);
            }
            _localSummaries = summaries;
        }

        /// <summary>
        /// The name (and access groups) prompt of "save as"; null when the user closes it.
        /// </summary>
        private static Tuple<string, List<AccessGroup>> AskName(IWin32Window owner, string suggestion, List<AccessGroup> accessGroups, string error)
        {
            // The dialog is taller only when there are access groups to list.
            using (var form = new Form { Text = Resources.BrataTo, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(360, accessGroups.Count > 0 ? 250 : 130) })
            {
                var name = new TextBox { Name = "configurationName", Text = suggestion ?? "", Location = new Point(12, 50), Width = 336 };
                var groups = new CheckedListBox { Name = "accessGroups", Location = new Point(12, 84), Size = new Size(336, 120), Visible = accessGroups.Count > 0, CheckOnClick = true };
                groups.Items.AddRange(accessGroups.Select(g => (object)g.Name).ToArray());
                // The buttons are placed from the client height, so they sit at the bottom in
                // either size.
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, form.ClientSize.Height - 34) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, form.ClientSize.Height - 34) };
                form.Controls.AddRange(new Control[]
                {
                    new Label { Name = "error", Text = error ?? "", ForeColor = Color.Firebrick, Location = new Point(12, 8), Size = new Size(336, 20) },
                    new Label { Text = "Configuration name", Location = new Point(12, 30), AutoSize = true }, name, groups, ok, cancel,
                });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Cancel or closing the window returns null, which ends the save-as loop.
                if (form.ShowDialog(owner) != DialogResult.OK)
                {
                    return null;
                }
                // Checked indices map back into accessGroups because the items were added in the
                // same order.
                var chosen = groups.CheckedIndices.Cast<int>().Select(i => accessGroups[i]).ToList();
                // The name is trimmed here, so surrounding spaces count toward neither the length
                // nor the uniqueness checks.
                return Tuple.Create(name.Text.Trim(), chosen);
            }
        }
    }
}
