// Stand-in for ThirdParty.Controls.ColorSlider.ColorSlider (a freely published WinForms slider whose vendored
// copy is missing): a horizontal slider between Minimum and Maximum, moved by mouse and arrow/page keys,
// raising ValueChanged.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThirdParty.Controls.ColorSlider
{
    public class ColorSlider : Control
    {
        private int _minimum;
        private int _maximum = 100;
        private int _value = 50;

        public ColorSlider()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
            Size = new Size(200, 30);
        }

        public event EventHandler ValueChanged;

        public int Minimum
        {
            get => _minimum;
            set { _minimum = value; if (_maximum < value) _maximum = value; Value = _value; Invalidate(); }
        }

        public int Maximum
        {
            get => _maximum;
            set { _maximum = value; if (_minimum > value) _minimum = value; Value = _value; Invalidate(); }
        }

        public int Value
        {
            get => _value;
            set
            {
                int v = Math.Max(_minimum, Math.Min(_maximum, value));
                if (v == _value)
                    return;
                _value = v;
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public uint SmallChange { get; set; } = 1;
        public uint LargeChange { get; set; } = 5;
        public Color BarInnerColor { get; set; } = Color.DarkSlateBlue;
        public Color BarOuterColor { get; set; } = Color.SkyBlue;
        public Color BarPenColor { get; set; } = Color.Gainsboro;
        public Color ElapsedInnerColor { get; set; } = Color.Chartreuse;
        public Color ElapsedOuterColor { get; set; } = Color.DarkGreen;
        public Size BorderRoundRectSize { get; set; } = new Size(8, 8);
        public Size ThumbRoundRectSize { get; set; } = new Size(8, 8);
        public Image ThumbImage { get; set; }
        public int ThumbSize { get; set; } = 15;

        private int ValueToX(int value)
        {
            int span = Math.Max(1, _maximum - _minimum);
            return ThumbSize / 2 + (int)((long)(Width - ThumbSize) * (value - _minimum) / span);
        }

        private int XToValue(int x)
        {
            int usable = Math.Max(1, Width - ThumbSize);
            return _minimum + (int)Math.Round((double)(x - ThumbSize / 2) * (_maximum - _minimum) / usable);
        }

        /// <summary>
        /// This stub fills the bar, the elapsed part and the thumb with flat colors and draws no
        /// outline, so BarOuterColor only colors the thumb, while BarPenColor, ElapsedOuterColor
        /// and the round-rect sizes go unused; the ColorSlider control paints them as gradients and
        /// rounded outlines.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            int mid = Height / 2;
            int thumbX = ValueToX(_value);
            using (var bar = new SolidBrush(BarInnerColor))
                e.Graphics.FillRectangle(bar, ThumbSize / 2, mid - 2, Width - ThumbSize, 4);
            using (var elapsed = new SolidBrush(ElapsedInnerColor))
                e.Graphics.FillRectangle(elapsed, ThumbSize / 2, mid - 2, thumbX - ThumbSize / 2, 4);
            var thumb = new Rectangle(thumbX - ThumbSize / 2, mid - ThumbSize / 2, ThumbSize, ThumbSize);
            if (ThumbImage != null)
                e.Graphics.DrawImage(ThumbImage, thumb);
            else
                using (var b = new SolidBrush(BarOuterColor))
                    e.Graphics.FillEllipse(b, thumb);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left)
                Value = XToValue(e.X);
        }

        /// <summary>
        /// This stub doesn't handle the mouse wheel, which moves the thumb in the ColorSlider
        /// control.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                Value = XToValue(e.X);
        }

        protected override bool IsInputKey(Keys keyData)
            => keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left: case Keys.Down: Value = _value - (int)SmallChange; break;
                case Keys.Right: case Keys.Up: Value = _value + (int)SmallChange; break;
                case Keys.PageDown: Value = _value - (int)LargeChange; break;
                case Keys.PageUp: Value = _value + (int)LargeChange; break;
                case Keys.Home: Value = _minimum; break;
                case Keys.End: Value = _maximum; break;
            }
        }
    }
}
