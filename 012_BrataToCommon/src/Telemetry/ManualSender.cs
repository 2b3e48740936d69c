using System;
using System.Diagnostics;
using BrataTo.Common.Properties;

namespace BrataTo.Common.Telemetry
{
    /// <summary>
    /// Lets the user send a telemetry package: opens a new mail in the default mail program and
    /// shows the package in Explorer to attach.
    /// </summary>
    public class ManualSender
    {
        public void Send(string packagePath, string systemId)
        {
            Process.Start("mailto:?subject=" + Uri.EscapeDataString($"{Resources.BrataTo_TelemetryEmail} {systemId}"));
            Process.Start("explorer.exe", $"/select,\"{packagePath}\"");
        }
    }
}
