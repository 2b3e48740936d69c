/*
 * Converts device-independent units to device pixels, using the scale of a temporary window's
 * composition target.
 */
using System.Windows.Interop;

namespace BrataTo.Common.Utils
{
    public static class DeviceIndependentUnitConverter
    {
        public static void TransformToPixels(
            double unitX, double unitY, out int pixelX, out int pixelY)
        {
            using (HwndSource hwndSource = new HwndSource(new HwndSourceParameters()))
            {
                var matrix = hwndSource.CompositionTarget.TransformToDevice;
                // The cast truncates: at scale 1.25, 101 units gives 126.25, which becomes 126.
                pixelX = (int)(matrix.M11 * unitX);
                pixelY = (int)(matrix.M22 * unitY);
            }
        }
    }
}
