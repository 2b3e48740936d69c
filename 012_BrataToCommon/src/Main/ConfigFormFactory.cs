/*
 * Shows the configuration options dialog modally, filled from the selected configuration, the
 * default configuration data and the example phrases. When the user confirms, it saves the ears
 * setting and, if the user may write configuration, writes the edits into a modified copy and
 * selects that copy.
 */
using System.Windows;
using System.Windows.Forms;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using BrataTo.Controls.Config;
using BrataTo.Telemetry;

namespace BrataTo.Common.Main
{
    public sealed class ConfigFormFactory : IConfigurationFormFactory
    {
        public bool Show(ConfigurationManager configurationManager, IWin32Window window)
        {
            var view = new ConfigurationOptionsView();
            var viewModel = ConfigurationReaderWriter.ReadViewModel(
                    configurationManager.SelectedConfiguration.ConfigData,
                    BrataTo.Analysis.BrataToConfiguration.Default.ConfigData,
                    configurationManager.ExamplePhrases);
            viewModel.EarsEnabled = SystemSettings.Default.EarsEnabled;
            // Without write permission the dialog is shown for viewing only, and edits are never
            // written back.
            viewModel.CanEdit = configurationManager.HasConfigWritePermissions;

            view.DataContext = viewModel;
            HostWindowProvider.CenterOnHost(view, window);

            bool? dialogResult;
            // Disposing the telemetry scope right after the dialog closes makes the tracked
            // navigation cover only the modal period.
            using (var telemetry = new TelemetryClient().TrackModalNavigation(NavigationLocation.Configuration))
            {
                dialogResult = view.ShowDialog();
            }

            if (dialogResult == true)
            {
                // Despite its name, this holds the previous ears value, which is compared with the
                // new one below.
                bool hasEarsChanged = SystemSettings.Default.EarsEnabled;
                SystemSettings.Default.EarsEnabled = viewModel.EarsEnabled;
                SystemSettings.Default.Save();

                if (configurationManager.HasConfigWritePermissions)
                {
                    var modifiedConfiguration = configurationManager.SelectedConfiguration.CreateModified();
                    ConfigurationReaderWriter.WriteViewModel(viewModel, modifiedConfiguration.ConfigData);

                    if (!configurationManager.SelectedConfiguration.HasEqualConfigData(modifiedConfiguration.ConfigData))
                    {
                        configurationManager.SetSelectedConfiguration(modifiedConfiguration);
                    }
                    else if (hasEarsChanged != viewModel.EarsEnabled)
                    {
                        configurationManager.SetSelectedConfiguration(configurationManager.SelectedConfiguration);
                    }
                }
                // Returns true on confirmation even without write permission, and false when the
                // dialog result is false or null.
                return true;
            }
            else return false;
        }
    }
}
