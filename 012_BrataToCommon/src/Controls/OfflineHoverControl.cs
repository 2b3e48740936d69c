/*
 * Shows a pale-red panel with an error icon docked left and a message taken from the control's
 * resources. It hands itself to a ControlSlider created with 150, and calls SlideDown each time it
 * becomes visible at run time; the slider is disposed with the control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrataTo.Common.Properties;
using BrataTo.Common.Utils;
using BrataTo.Controls.Labels;

namespace BrataTo.Common.Controls
{
	public class OfflineHoverControl : UserControl
	{
		#region Component Designer generated code

		private IContainer components;


		private Panel pnlOfflineHover;
		private PictureBox picError;
		private QvsLabel lblMessage;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				_slider?.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OfflineHoverControl));
			this.pnlOfflineHover = new Panel();
			this.lblMessage = new QvsLabel();
			this.picError = new PictureBox();
			this.pnlOfflineHover.SuspendLayout();
			((ISupportInitialize)(this.picError)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlOfflineHover
			// 
			this.pnlOfflineHover.AutoSize = true;
			this.pnlOfflineHover.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.pnlOfflineHover.BackColor = Color.FromArgb(253, 227, 227);
			this.pnlOfflineHover.Controls.Add(this.lblMessage);
			this.pnlOfflineHover.Controls.Add(this.picError);
			this.pnlOfflineHover.Dock = DockStyle.Fill;
			this.pnlOfflineHover.Location = new Point(0, 0);
			this.pnlOfflineHover.Margin = new Padding(0);
			this.pnlOfflineHover.Name = "pnlOfflineHover";
			this.pnlOfflineHover.Size = new Size(400, 100);
			this.pnlOfflineHover.TabIndex = 3;
			// 
			// lblMessage
			// 
			this.lblMessage.Dock = DockStyle.Fill;
			this.lblMessage.Font = new Font("Segoe UI", 9F);
			this.lblMessage.ForeColor = Color.FromArgb(7, 26, 43);
			this.lblMessage.Location = new Point(100, 0);
			this.lblMessage.Margin = new Padding(3);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Padding = new Padding(10);
			this.lblMessage.Size = new Size(300, 100);
			this.lblMessage.TabIndex = 1;
			this.lblMessage.Text = resources.GetString("lblMessage.Text");
			this.lblMessage.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// picError
			// 
			this.picError.Dock = DockStyle.Left;
			this.picError.ErrorImage = null;
			this.picError.Image = Resources.Error_Icon;
			this.picError.InitialImage = null;
			this.picError.Location = new Point(0, 0);
			this.picError.MinimumSize = new Size(0, 50);
			this.picError.Name = "picError";
			this.picError.Size = new Size(100, 100);
			this.picError.SizeMode = PictureBoxSizeMode.CenterImage;
			this.picError.TabIndex = 0;
			this.picError.TabStop = false;
			// 
			// OfflineHoverControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this.pnlOfflineHover);
			this.MinimumSize = new Size(400, 100);
			this.Name = "OfflineHoverControl";
			this.Size = new Size(400, 100);
			this.VisibleChanged += new System.EventHandler(this.OfflineHoverControl_VisibleChanged);
			this.pnlOfflineHover.ResumeLayout(false);
			((ISupportInitialize)(this.picError)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private readonly ControlSlider _slider;

		public OfflineHoverControl()
		{
			InitializeComponent();
			_slider = new ControlSlider(this, 150);
		}

		/// <summary>
		/// Hiding the control does nothing here. In the designer the slide is skipped, so the
		/// control simply appears.
		/// </summary>
		private void OfflineHoverControl_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible && !this.DesignMode)
			{
				_slider.SlideDown();
			}
		}
	}
}
