using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Busy indicator: an arc turning while the control is enabled and visible.
    /// </summary>
    public class LoadSpinner : Control
    {
        private readonly Timer _timer = new Timer { Interval = 80 };
        private int _angle;

        public LoadSpinner()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            _timer.Tick += (s, e) =>
            {
                _angle = (_angle + 30) % 360;
                Invalidate();
            };
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            _timer.Enabled = Enabled;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _timer.Enabled = Enabled;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = Math.Min(ClientSize.Width, ClientSize.Height) - 6;
            if (size <= 0)
            {
                return;
            }
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(ColorUtils.ACTIVE_BTN_DARK, 4))
            {
                e.Graphics.DrawArc(pen, (ClientSize.Width - size) / 2, (ClientSize.Height - size) / 2, size, size, _angle, 270);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
