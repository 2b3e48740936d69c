using System;
using System.Reflection;
using BrataTo.Common.Controls;

namespace BrataTo.Common.Utils
{
    /// <summary>
    /// The host application and the add-in version of this process, set once when the add-in starts.
    /// </summary>
    public sealed class VersionGetter
    {
        private static VersionGetter _instance;

        private readonly Version _hostVersion;

        private VersionGetter(OfficeApp officeApp, Version hostVersion, Version qvsVersion, string qvsDisplayVersion)
        {
            OfficeApp = officeApp;
            _hostVersion = hostVersion;
            QvsVersion = qvsVersion;
            QvsDisplayVersion = qvsDisplayVersion;
        }

        /// <summary>Throws until Initialize has run.</summary>
        public static VersionGetter Instance => _instance ?? throw new InvalidOperationException("VersionGetter has not been initialized.");

        public OfficeApp OfficeApp { get; }

        public Version QvsVersion { get; }

        public string QvsDisplayVersion { get; }

        /// <summary>
        /// Called by the add-in at start with the host's Application.Version (e.g. "16.0") and the
        /// add-in's assembly, whose informational version is the displayed one.
        /// </summary>
        public static void Initialize(OfficeApp officeApp, string hostVersion, Assembly addInAssembly)
        {
            Version.TryParse(hostVersion, out var host);
            var version = addInAssembly.GetName().Version;
            var display = addInAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                          ?? version.ToString(3);
            _instance = new VersionGetter(officeApp, host ?? new Version(0, 0), version, display);
        }

        public bool IsVersionAtLeast(OfficeVersion version) => _hostVersion.Major >= (int)version;
    }
}
