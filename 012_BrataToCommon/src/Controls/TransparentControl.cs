/*
 * Control that paints no background of its own, so whatever lies beneath it shows through.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Common.Controls;
public class TransparentControl : Control
{
    public TransparentControl()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        // Opaque stops the control from painting its background.
        SetStyle(ControlStyles.Opaque, true);
        BackColor = Color.Transparent;
    }

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            // With this style, windows beneath are painted first, so their content stays visible
            // under this control.
            cp.ExStyle = cp.ExStyle | 0x20; // Add WS_EX_TRANSPARENT style
            return cp;
        }
    }
}
