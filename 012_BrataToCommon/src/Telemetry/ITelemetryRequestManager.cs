using System.Windows.Forms;

namespace BrataTo.Common.Telemetry
{
    /// <summary>Lets the user see, save or send the telemetry log.</summary>
    public interface ITelemetryRequestManager
    {
        void OpenTelemetryLogDir();

        void RequestTelemetry(IWin32Window owner);
    }
}
