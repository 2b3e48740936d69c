/*
 * Combines a magnifier icon and a DotNetBar text box with an X button into a search field that
 * reports text changes through SearchTextChanged. The X button clears the box, clicking the box
 * focuses it, and the owner can supply suggestions through AutoCompleteStringCollection. Each
 * handler logs exceptions through DebugHelper instead of letting them escape the UI event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

using log4net;

using BrataTo.Common.Debugging;

namespace BrataTo.Common.Controls
{
    /// <summary>
    /// A search box for BrataTo applications.
    /// </summary>
    public class QVSSearchBox : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(QVSSearchBox));

        private System.ComponentModel.IContainer components;
        private TextBoxX searchTextBox;
        private TableLayoutPanel mainLayout;
        private PictureBox searchPicBox;

        /// <summary>
        /// Creates a new instance of <see cref="QVSSearchBox"/>.
        /// </summary>
        public QVSSearchBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fires when the text in the search box changes.
        /// </summary>
        public event EventHandler SearchTextChanged;

        /// <summary>
        /// Gets the current text in the search box.
        /// </summary>
        public string SearchText => searchTextBox.Text;

        /// <summary>
        /// This allows inheriting controls to access the AutoCompleteCustomSource of this SearchBox.
        /// </summary>
        public AutoCompleteStringCollection AutoCompleteStringCollection
        {
            // The value feeds the Suggest-mode CustomSource set in InitializeComponent. This is
            // write-only, so callers cannot read the current collection back.
            set
            {
                searchTextBox.AutoCompleteCustomSource = value;
            }
        }

        /// <summary>
        /// Raised by the text box's custom X button, which InitializeComponent also binds to the
        /// Ins shortcut.
        /// </summary>
        private void searchTextBox_X_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                Clear();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger,
                    nameof(searchTextBox_X_ButtonClick));
            }
        }

        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The sender is this control rather than the inner text box, so subscribers read
                // the new value from SearchText.
                SearchTextChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger,
                    nameof(SearchTextBox_TextChanged));
            }
        }

        /// <summary>
        /// Clicking anywhere on the text box gives it keyboard focus.
        /// </summary>
        private void On_Mouse_Click(object sender, MouseEventArgs e)
        {
            try
            {
                searchTextBox.Focus();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger,
                    nameof(On_Mouse_Click));
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can clear the box other than through the X
        /// button.
        /// </summary>
        internal void Clear()
        {
            searchTextBox.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The icon sits in a fixed 30-pixel column, and the text box fills the remaining
        /// percentage column, anchored left and right so it stretches with the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.searchTextBox = new TextBoxX();
            this.mainLayout = new TableLayoutPanel();
            this.searchPicBox = new PictureBox();
            this.mainLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchPicBox)).BeginInit();
            this.SuspendLayout();
            // 
            // searchTextBox
            // 
            this.searchTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.searchTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.searchTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.searchTextBox.Border.Class = "TextBoxBorder";
            this.searchTextBox.Border.CornerType = eCornerType.Square;
            this.searchTextBox.ButtonCustom.Image = Properties.Resources.X_SearchBox;
            this.searchTextBox.ButtonCustom.Shortcut = eShortcut.Ins;
            this.searchTextBox.ButtonCustom.SymbolColor = Color.White;
            this.searchTextBox.ButtonCustom.Visible = true;
            this.searchTextBox.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.searchTextBox.Location = new Point(30, 0);
            this.searchTextBox.Margin = new Padding(0);
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.PreventEnterBeep = true;
            this.searchTextBox.Size = new Size(370, 29);
            this.searchTextBox.TabIndex = 6;
            this.searchTextBox.WatermarkText = "Search";
            this.searchTextBox.ButtonCustomClick += new EventHandler(this.searchTextBox_X_ButtonClick);
            this.searchTextBox.MouseClick += new MouseEventHandler(this.On_Mouse_Click);
            this.searchTextBox.TextChanged += new EventHandler(this.SearchTextBox_TextChanged);
            // 
            // mainLayout
            // 
            this.mainLayout.AutoSize = true;
            this.mainLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.mainLayout.ColumnCount = 2;
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.mainLayout.Controls.Add(this.searchPicBox, 0, 0);
            this.mainLayout.Controls.Add(this.searchTextBox, 1, 0);
            this.mainLayout.Dock = DockStyle.Top;
            this.mainLayout.GrowStyle = TableLayoutPanelGrowStyle.AddColumns;
            this.mainLayout.Location = new Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 1;
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.Size = new Size(400, 29);
            this.mainLayout.TabIndex = 7;
            // 
            // searchPicBox
            // 
            this.searchPicBox.Dock = DockStyle.Fill;
            this.searchPicBox.Image = Properties.Resources.MagGlass_Small;
            this.searchPicBox.Location = new Point(0, 0);
            this.searchPicBox.Margin = new Padding(0);
            this.searchPicBox.Name = "searchPicBox";
            this.searchPicBox.Size = new Size(30, 29);
            this.searchPicBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.searchPicBox.TabIndex = 0;
            this.searchPicBox.TabStop = false;
            // 
            // QVSSearchBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.mainLayout);
            this.Name = "QVSSearchBox";
            this.Size = new Size(400, 29);
            this.mainLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.searchPicBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
