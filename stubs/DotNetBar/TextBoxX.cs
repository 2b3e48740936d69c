// Stand-in for DevComponents.DotNetBar.Controls.TextBoxX (commercial DotNetBar suite, not served): a text box
// with a border style, a watermark shown while empty, and a custom button at its right edge that raises
// ButtonCustomClick (also on its shortcut key).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class InputButtonSettings
    {
        private readonly TextBoxX _owner;
        private bool _visible;
        private Image _image;

        internal InputButtonSettings(TextBoxX owner)
        {
            _owner = owner;
        }

        public Image Image
        {
            get => _image;
            set { _image = value; _owner.UpdateButton(); }
        }

        public eShortcut Shortcut { get; set; }

        public Color SymbolColor { get; set; }

        public bool Visible
        {
            get => _visible;
            set { _visible = value; _owner.UpdateButton(); }
        }
    }

    public class TextBoxX : TextBox
    {
        private readonly Button _button;
        private readonly Label _watermark;

        public TextBoxX()
        {
            Border = new ElementStyle();
            ButtonCustom = new InputButtonSettings(this);
            _button = new Button { Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, Visible = false, TabStop = false, Cursor = Cursors.Default };
            _button.FlatAppearance.BorderSize = 0;
            _button.Click += (s, e) => OnButtonCustomClick(EventArgs.Empty);
            _watermark = new Label { Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText, BackColor = Color.Transparent, Enabled = false };
            Controls.Add(_button);
            Controls.Add(_watermark);
        }

        /// <summary>
        /// Border is kept but never read, so border settings change nothing in this stub, unlike
        /// DotNetBar, which draws the border they describe.
        /// </summary>
        public ElementStyle Border { get; }

        public InputButtonSettings ButtonCustom { get; }

        public bool PreventEnterBeep { get; set; }

        public string WatermarkText
        {
            get => _watermark.Text;
            set => _watermark.Text = value;
        }

        public event EventHandler ButtonCustomClick;

        internal void UpdateButton()
        {
            _button.Visible = ButtonCustom.Visible;
            _button.Image = ButtonCustom.Image;
            _button.Text = ButtonCustom.Image == null ? "x" : string.Empty;
        }

        protected virtual void OnButtonCustomClick(EventArgs e) => ButtonCustomClick?.Invoke(this, e);

        protected override void OnTextChanged(EventArgs e)
        {
            _watermark.Visible = TextLength == 0;
            base.OnTextChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ButtonCustom.Visible && ButtonCustom.Shortcut != eShortcut.None && (int)e.KeyCode == (int)ButtonCustom.Shortcut)
            {
                e.Handled = true;
                OnButtonCustomClick(EventArgs.Empty);
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (PreventEnterBeep && e.KeyChar == '\r')
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
