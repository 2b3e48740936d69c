/*
 * Shows a license result as an icon, a main message and, below them, either a plain detail label
 * or a clickable link. Callers pick the state with ShowMessage, ShowTeamLicenseError or
 * ShowTeamSuccess. The error path sets the link text and keeps the address returned by
 * FormUtils.SetEmailLink, which the click handler later opens with Process.Start. Both detail
 * widgets sit in one panel, and the error and success paths each show one and hide the other.
 */
using System.Diagnostics;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BrataTo.Common.Debugging;
using BrataTo.Controls.Config;
using BrataTo.Controls;
using log4net;


namespace BrataTo.Common.Controls.Setup
{
    public class LicenseMessageControl : UserControl
    {
        /// <summary>
        /// The address returned by SetEmailLink in ShowLinkMessage, opened when the link is
        /// clicked.
        /// </summary>
        private string _linkAddress;
        private IContainer components;
        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(LicenseMessageControl));

        private PictureBox picResult;

        private Label lblMessage;

        private LinkLabel lnkMessageDetail;

        private Panel pnlLicenseMessageDetail;

        private Label lblMessageDetail;
        private TableLayoutPanel tblLicenseMessage;

        public LicenseMessageControl()
        {
            InitializeComponent();
        }

        public void ShowMessage(string message)
        {
            // Clearing the image leaves the icon slot empty, and the detail widgets keep whatever
            // visibility the previous call set.
            picResult.Image = null;
            lblMessage.Text = message;
        }

        public void ShowTeamLicenseError(string message)
        {
            picResult.Image = BrataTo.Controls.Properties.Resources.ErrorAlertIcon;
            // A null or empty message falls back to the default failure text from the resources.
            lblMessage.Text = string.IsNullOrEmpty(message) ? FormResources.LicenseMessageControl_LicenseFailQTS : message;
            // The link text is set before ShowLinkMessage passes the LinkLabel to SetEmailLink.
            lnkMessageDetail.Text = FormResources.LicenseMessageControl_LicenseFailDetailQTS;
            ShowLinkMessage();
        }

        public void ShowTeamSuccess()
        {
            string success = FormResources.LicenseMessageControl_SuccessQTS;
            // Team success passes an empty detail string, so the detail label is shown with no
            // text.
            ShowSuccess(success, string.Empty);
        }

        private void ShowSuccess(string lblMessageText, string lblMessageDetailText)
        {
            picResult.Image = BrataTo.Controls.Properties.Resources.CheckAlertIcon;
            lblMessage.Text = lblMessageText;
            lblMessageDetail.Text = lblMessageDetailText;
            lblMessageDetail.Show();
            lnkMessageDetail.Hide();
        }

        private void ShowLinkMessage()
        {
            _linkAddress = BrataTo.Controls.FormUtils.SetEmailLink(lnkMessageDetail);
            lnkMessageDetail.Show();
            lblMessageDetail.Hide();
        }

        private void LblMessageDetail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(_linkAddress);
            }
            catch (Exception ex)
            {
                // A failure to start the address is logged through DebugHelper instead of escaping
                // the click event.
                DebugHelper.HandleUnknownException(ex, _logger, "LblMessageDetail_LinkClicked");
            }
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
        /// Columns 0 and 2 each take 50% around an auto-sized middle column, which centres the
        /// icon, message and detail panel horizontally.
        /// </summary>
        private void InitializeComponent()
        {
            tblLicenseMessage = new TableLayoutPanel();
            picResult = new PictureBox();
            lblMessage = new Label();
            pnlLicenseMessageDetail = new Panel();
            lblMessageDetail = new Label();
            lnkMessageDetail = new LinkLabel();
            tblLicenseMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picResult).BeginInit();
            pnlLicenseMessageDetail.SuspendLayout();
            SuspendLayout();
            // 
            // tblLicenseMessage
            // 
            tblLicenseMessage.AutoSize = true;
            tblLicenseMessage.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tblLicenseMessage.ColumnCount = 3;
            tblLicenseMessage.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblLicenseMessage.ColumnStyles.Add(new ColumnStyle());
            tblLicenseMessage.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblLicenseMessage.Controls.Add(picResult, 1, 0);
            tblLicenseMessage.Controls.Add(lblMessage, 1, 1);
            tblLicenseMessage.Controls.Add(pnlLicenseMessageDetail, 1, 2);
            tblLicenseMessage.Dock = DockStyle.Fill;
            tblLicenseMessage.Location = new Point(0, 0);
            tblLicenseMessage.Name = "tblLicenseMessage";
            tblLicenseMessage.RowCount = 3;
            tblLicenseMessage.RowStyles.Add(new RowStyle());
            tblLicenseMessage.RowStyles.Add(new RowStyle());
            tblLicenseMessage.RowStyles.Add(new RowStyle());
            tblLicenseMessage.Size = new Size(434, 297);
            tblLicenseMessage.TabIndex = 0;
            // 
            // picResult
            // 
            picResult.Anchor = AnchorStyles.None;
            picResult.Image = BrataTo.Controls.Properties.Resources.CheckAlertIcon;
            picResult.Location = new Point(195, 30);
            picResult.Margin = new Padding(3, 30, 3, 30);
            picResult.Name = "picResult";
            picResult.Size = new Size(42, 42);
            picResult.SizeMode = PictureBoxSizeMode.AutoSize;
            picResult.TabIndex = 0;
            picResult.TabStop = false;
            // 
            // lblMessage
            // 
            lblMessage.AutoSize = true;
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMessage.ForeColor = Color.FromArgb(71, 71, 71);
            lblMessage.Location = new Point(108, 102);
            lblMessage.MaximumSize = new Size(400, 0);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(217, 42);
            lblMessage.TabIndex = 1;
            lblMessage.Text = "License Validated!\r\nThank you for using BrataTo.\r\n";
            lblMessage.TextAlign = ContentAlignment.TopCenter;
            // 
            // pnlLicenseMessageDetail
            // 
            pnlLicenseMessageDetail.AutoSize = true;
            pnlLicenseMessageDetail.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlLicenseMessageDetail.Controls.Add(lblMessageDetail);
            pnlLicenseMessageDetail.Controls.Add(lnkMessageDetail);
            pnlLicenseMessageDetail.Dock = DockStyle.Top;
            pnlLicenseMessageDetail.Location = new Point(108, 164);
            pnlLicenseMessageDetail.Margin = new Padding(3, 20, 3, 3);
            pnlLicenseMessageDetail.Name = "pnlLicenseMessageDetail";
            pnlLicenseMessageDetail.Size = new Size(217, 105);
            pnlLicenseMessageDetail.TabIndex = 3;
            // 
            // lblMessageDetail
            // 
            lblMessageDetail.AutoSize = true;
            lblMessageDetail.Dock = DockStyle.Fill;
            lblMessageDetail.Font = new Font("Segoe UI", 12F);
            lblMessageDetail.ForeColor = Color.FromArgb(71, 71, 71);
            lblMessageDetail.Location = new Point(0, 0);
            lblMessageDetail.Name = "lblMessageDetail";
            lblMessageDetail.Size = new Size(81, 63);
            lblMessageDetail.TabIndex = 3;
            lblMessageDetail.Text = "Name\r\nCompany\r\nValid Until";
            lblMessageDetail.TextAlign = ContentAlignment.MiddleCenter;
            lblMessageDetail.Visible = false;
            // 
            // lnkMessageDetail
            // 
            lnkMessageDetail.AutoSize = true;
            lnkMessageDetail.Dock = DockStyle.Fill;
            lnkMessageDetail.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lnkMessageDetail.ForeColor = Color.FromArgb(71, 71, 71);
            lnkMessageDetail.LinkBehavior = LinkBehavior.NeverUnderline;
            lnkMessageDetail.Location = new Point(0, 0);
            lnkMessageDetail.Name = "lnkMessageDetail";
            lnkMessageDetail.Size = new Size(120, 42);
            lnkMessageDetail.TabIndex = 2;
            lnkMessageDetail.TabStop = true;
            lnkMessageDetail.Text = "Message details\r\nwith link\r\n";
            lnkMessageDetail.TextAlign = ContentAlignment.MiddleCenter;
            lnkMessageDetail.Visible = false;
            lnkMessageDetail.VisitedLinkColor = Color.Blue;
            lnkMessageDetail.LinkClicked += new LinkLabelLinkClickedEventHandler(LblMessageDetail_LinkClicked);
            // 
            // LicenseMessageControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(tblLicenseMessage);
            Name = "LicenseMessageControl";
            Size = new Size(434, 297);
            tblLicenseMessage.ResumeLayout(false);
            tblLicenseMessage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)picResult).EndInit();
            pnlLicenseMessageDetail.ResumeLayout(false);
            pnlLicenseMessageDetail.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
