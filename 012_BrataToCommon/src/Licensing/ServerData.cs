/*
 * Reads server connection settings for an Office application from the Windows registry and exposes
 * them through read-only properties. The constructor tries HKLM first and falls back to HKCU only
 * when the HKLM subkey is missing. It requires the URL and the AD flag, then resolves the server
 * type separately, so the type can come from a different hive than the other settings.
 * ServerDataFactory wraps construction: on a ServerDataException it shows a modal error window and
 * returns null.
 */
using System;
using BrataTo.IdentityManagement;

using Microsoft.Win32;
using BrataTo.Common.Main;
using log4net;

namespace BrataTo.Common.Licensing
{
    public class ServerData
    {
        /// <summary>
        /// The suffix is appended with no separator, so the Excel settings live under a subkey
        /// ending in BrataToExcel.
        /// </summary>
        private const string SETTINGS_KEY_PREFIX = @"SOFTWARE\SELDENO\BrataTo";
        private const string SERVER_ADDRESS_PROP = "ServerUrl";
        private const string AD_AUTH_PROP = "AuthenticateWithAd";
        private const string TENANT_PROP = "Tenant";
        private const string SERVER_TYPE_PROP = "ServerType";

        static ILog _logger = LogManager.GetLogger(typeof(ServerData));

        private ServerType _serverType;
        private string _serverUrl;
        private bool _authenticateWithAd;
        private string _tenant;

        public ServerType ServerType { get => _serverType; private set => _serverType = value; }
        public string ServerUrl
        {
            get => _serverUrl;
            private set => _serverUrl = value;
        }
        public bool AuthenticateWithAd
        {
            get => _authenticateWithAd;
            private set => _authenticateWithAd = value;
        }
        public string Tenant { get => _tenant; private set => _tenant = value; }

        /// <summary>
        /// Returns false only when the subkey is absent, which lets the caller try another hive. A
        /// subkey that lacks ServerUrl or an integer AuthenticateWithAd throws instead, possibly
        /// after ServerUrl has already been set. A missing Tenant becomes null.
        /// </summary>
        private bool PopulateSettings(RegistryKey regKey, string settingsSuffix)
        {
            // This is a reference comparison, so only the static LocalMachine and CurrentUser key
            // objects pass.
            if (regKey != Registry.LocalMachine && regKey != Registry.CurrentUser)
            {
                throw new ServerDataException("Invalid registry key provided. Expected LocalMachine or CurrentUser.");
            }

            using (RegistryKey SoftwareData = regKey.OpenSubKey(SETTINGS_KEY_PREFIX + settingsSuffix))
            {
                if (SoftwareData == null)
                {
                    return false;
                }

                string serverAddress = SoftwareData.GetValue(SERVER_ADDRESS_PROP) as string;
                if (serverAddress != null)
                {
                    ServerUrl = serverAddress;
                }
                else
                {
                    throw new ServerDataException("Unable to find server url value in registry.");
                }

                object adAuthValue = SoftwareData.GetValue(AD_AUTH_PROP);
                // Only a DWORD value unboxes to int; a string such as "1" throws. A value of 0
                // gives false, and 1 or any other nonzero value gives true.
                if (adAuthValue is int adAuth)
                {
                    AuthenticateWithAd = adAuth != 0;
                }
                else
                {
                    throw new ServerDataException("Unable to find authenticate with ad value in registry.");
                }

                string tenantValue = SoftwareData.GetValue(TENANT_PROP) as string;
                if (tenantValue != null)
                {
                    Tenant = tenantValue;
                }
                else
                {
                    Tenant = null;
                }
            }

            return true;
        }

        public ServerData(OfficeAppType appType)
        {
            // Every app type other than Excel maps to the Word settings.
            string settingsSuffix = appType == OfficeAppType.Excel ? "Excel" : "Word";
 
            // Short-circuit evaluation means HKCU is read only when the HKLM subkey is missing. If
            // the HKLM subkey exists but is incomplete, the exception propagates and HKCU is never
            // tried.
            if (!PopulateSettings(Registry.LocalMachine, settingsSuffix) && !PopulateSettings(Registry.CurrentUser, settingsSuffix))
            {
                throw new ServerDataException("Unable to find server data in registry");
            }

            // This step does not throw for bad data, because read errors come back as null and end
            // up as Unknown.
            SetStrategyType(appType);
        }

        private void SetStrategyType(OfficeAppType appType)
        {
            string settingsSuffix = appType == OfficeAppType.Excel ? "Excel" : "Word";

            
            string serverTypeValue = GetServerTypeFromRegistry(settingsSuffix);

            // Matching ignores case, so "Cloud" or "CLOUD" both give Cloud. A null value or any
            // other string falls through to Unknown.
            if (string.Equals(serverTypeValue, "cloud", System.StringComparison.OrdinalIgnoreCase))
            {
                ServerType = ServerType.Cloud;
                return;
            }

            if (string.Equals(serverTypeValue, "qts", System.StringComparison.OrdinalIgnoreCase))
            {
                ServerType = ServerType.QTS;
                return;
            }

            ServerType = ServerType.Unknown;
        }

        /// <summary>
        /// Returns the HKLM value when it is non-null, otherwise the HKCU value. An HKLM subkey
        /// that exists but has no ServerType still falls back to HKCU. Read errors are logged as
        /// warnings and yield null.
        /// </summary>
        private string GetServerTypeFromRegistry(string settingsSuffix)
        {
            try
            {
                string serverTypeValue = GetServerTypeFromRegistryKey(Registry.LocalMachine, settingsSuffix);
                if (serverTypeValue != null)
                {
                    return serverTypeValue;
                }

                return GetServerTypeFromRegistryKey(Registry.CurrentUser, settingsSuffix);
            }
            catch (System.Exception ex)
            {
                _logger.WarnFormat("Error reading ServerType from registry: {0}", ex.Message);
                return null;
            }
        }

        private string GetServerTypeFromRegistryKey(RegistryKey regKey, string settingsSuffix)
        {
            try
            {
                using (RegistryKey softwareData = regKey.OpenSubKey(SETTINGS_KEY_PREFIX + settingsSuffix))
                {
                    // Gives null when the subkey is missing or the value is not a string.
                    return softwareData?.GetValue(SERVER_TYPE_PROP) as string;
                }
            }
            catch (System.Exception ex)
            {
                _logger.WarnFormat("Error reading ServerType from registry key {0}: {1}", regKey.Name, ex.Message);
                return null;
            }
        }
    }

    public class ServerDataFactory
    {
        private OfficeAppType _appType;

        public ServerDataFactory(OfficeAppType appType)
        {
            _appType = appType;
        }

        /// <summary>
        /// Returns null once the user closes the error dialog, so callers must check for null. Only
        /// ServerDataException is caught; other exceptions propagate.
        /// </summary>
        public ServerData CreateServerData()
        {
            ServerData serverData = null;

            try
            {
                serverData = new ServerData(_appType);
            }
            catch (ServerDataException)
            {
                System.Windows.Window serverSettingsErrorWindow = new BrataTo.Controls.WpfControls.ErrorWindow(new Configuration.Authentication.ServerSettingsError(), "Server Settings Error");
                // The window is centred on the host before ShowDialog blocks until it closes.
                BrataTo.Controls.HostWindowProvider.CenterOnHost(serverSettingsErrorWindow, null);
                serverSettingsErrorWindow.ShowDialog();
                serverData = null;
            }

            return serverData;
        }
    }

    public class ServerDataException : Exception
    {
        public ServerDataException(string message) : base(message)
        {

        }
    }
}
