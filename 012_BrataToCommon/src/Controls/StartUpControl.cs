/*
 * A WinForms start-up screen that shows a "please wait" message with a spinner, or a pink error
 * panel with a support email link and a button to save log files. Callers switch between the two
 * states with InitializeComponents, UpdateComponentsForError and UpdateComponentsForSuccess, and
 * read the current state with IsErrorState. The spinner's Enabled flag follows the control's own
 * visibility whenever that changes.
 */
using log4net;
using BrataTo.Common;
using BrataTo.Common.Debugging;
using BrataTo.Controls;
using BrataTo.Core;
using System;
using System.Windows.Forms;

namespace BrataTo.Common.Controls
{
    public class StartUpControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tblMain;
        private PictureBox picQVSLogo;
        private Panel pnlLogo;
        private Panel pnlStartUpInfo;
        private Panel pnlFooter;
        private Label lblLicenseFooter;
        private TableLayoutPanel tblInfo;
        private Panel pnlText;
        private Label lblStartingText;
        private Panel pnlSpinner;
        private BrataTo.Controls.LoadSpinner picStartUpSpinner;
        private Panel pnlError;
        private Label lblError;
        private BrataTo.Controls.QVSFooterButton btnSaveLogFiles;
        private System.Windows.Forms.LinkLabel lnkSupportEmail;
        private TableLayoutPanel tblError;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(StartUpControl));
        /// <summary>
        /// True only after UpdateComponentsForError, until InitializeComponents or
        /// UpdateComponentsForSuccess clears it again.
        /// </summary>
        private bool _isErrorState;


        public StartUpControl()
        {
            InitializeComponent();
            // Each time Visible changes, the spinner's Enabled is set to match it.
            VisibleChanged += StartUpControl_VisibleChanged;
            lnkSupportEmail.LinkClicked += LnkSupportEmail_LinkClicked;
        }

        private void LnkSupportEmail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Prefixes the link text with FormResources.Mailto and hands the result to the
                // shell to open.
                System.Diagnostics.Process.Start(FormResources.Mailto + lnkSupportEmail.Text);
            }
            catch (Exception ex)
            {
                // A failure to launch is logged and shown in an error dialog rather than thrown
                // out of the click handler.
                _logger.Error(ex);
                QvsMessageDialog.ShowErrorDialog(FormResources.MailLinkError, FormResources.QvsError, this);
            }
        }
        private void StartUpControl_VisibleChanged(object sender, EventArgs e)
        {
            picStartUpSpinner.Enabled = this.Visible;
        }

        public void InitializeComponents()
        {
            lblStartingText.Visible = true;
            picStartUpSpinner.Visible = true;
            pnlError.Visible = false;
            _isErrorState = false;
            // The designer text is a format string: the first call replaces its placeholder with
            // the product name, and later calls format the text that has already been substituted.
            lblError.Text = string.Format(lblError.Text, Application.ProductName);
        }

        public void UpdateComponentsForError()
        {
            lblStartingText.Visible = false;
            picStartUpSpinner.Visible = false;
            picStartUpSpinner.Enabled = false;
            pnlError.Visible = true;
            _isErrorState = true;
        }

        public bool IsErrorState()
        {
            // Visible reports false while any parent is hidden, so the state is tracked separately.
            return _isErrorState;
        }

        public void UpdateComponentsForSuccess()
        {
            lblStartingText.Visible = true;
            picStartUpSpinner.Visible = true;
            // Uses Visible rather than true, following the same rule as the VisibleChanged
            // handler, so a hidden control leaves the spinner disabled.
            picStartUpSpinner.Enabled = this.Visible;
            pnlError.Visible = false;
            _isErrorState = false;
        }

        private void btnSaveLogFiles_Click(object sender, EventArgs e)
        {
            try
            {
                LogFileDialog.Show(this);
                // Runs after the log-file dialog closes; an exception from either call goes to
                // DebugHelper instead of leaving the handler.
                GlobalSyncContext.EnsureContext();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // The spinner is disposed here explicitly as well, but only when disposing is true
                // and components is not null.
                picStartUpSpinner.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartUpControl));
            this.tblMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlLogo = new System.Windows.Forms.Panel();
            this.picQVSLogo = new System.Windows.Forms.PictureBox();
            this.pnlStartUpInfo = new System.Windows.Forms.Panel();
            this.tblInfo = new System.Windows.Forms.TableLayoutPanel();
            this.pnlText = new System.Windows.Forms.Panel();
            this.lblStartingText = new System.Windows.Forms.Label();
            this.pnlSpinner = new System.Windows.Forms.Panel();
            this.picStartUpSpinner = new BrataTo.Controls.LoadSpinner();
            this.pnlError = new System.Windows.Forms.Panel();
            this.tblError = new System.Windows.Forms.TableLayoutPanel();
            this.lblError = new System.Windows.Forms.Label();
            this.lnkSupportEmail = new System.Windows.Forms.LinkLabel();
            this.btnSaveLogFiles = new BrataTo.Controls.QVSFooterButton();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lblLicenseFooter = new System.Windows.Forms.Label();
            this.tblMain.SuspendLayout();
            this.pnlLogo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picQVSLogo)).BeginInit();
            this.pnlStartUpInfo.SuspendLayout();
            this.tblInfo.SuspendLayout();
            this.pnlText.SuspendLayout();
            this.pnlSpinner.SuspendLayout();
            this.pnlError.SuspendLayout();
            this.tblError.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblMain
            // 
            this.tblMain.AutoSize = true;
            this.tblMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblMain.ColumnCount = 1;
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.Controls.Add(this.pnlLogo, 0, 1);
            this.tblMain.Controls.Add(this.pnlStartUpInfo, 0, 2);
            this.tblMain.Controls.Add(this.pnlFooter, 0, 4);
            this.tblMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMain.Location = new System.Drawing.Point(0, 0);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 5;
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 51.92308F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 250F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 48.07692F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblMain.Size = new System.Drawing.Size(506, 365);
            this.tblMain.TabIndex = 0;
            // 
            // pnlLogo
            // 
            this.pnlLogo.AutoSize = true;
            this.pnlLogo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlLogo.Controls.Add(this.picQVSLogo);
            this.pnlLogo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLogo.Location = new System.Drawing.Point(3, 23);
            this.pnlLogo.Name = "pnlLogo";
            this.pnlLogo.Size = new System.Drawing.Size(500, 32);
            this.pnlLogo.TabIndex = 1;
            // 
            // picQVSLogo
            // 
            this.picQVSLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.picQVSLogo.Image = global::BrataTo.Common.Properties.Resources.QVS_Full_Colour;
            this.picQVSLogo.Location = new System.Drawing.Point(92, -14);
            this.picQVSLogo.MinimumSize = new System.Drawing.Size(268, 43);
            this.picQVSLogo.Name = "picQVSLogo";
            this.picQVSLogo.Size = new System.Drawing.Size(271, 44);
            this.picQVSLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picQVSLogo.TabIndex = 0;
            this.picQVSLogo.TabStop = false;
            // 
            // pnlStartUpInfo
            // 
            this.pnlStartUpInfo.AutoSize = true;
            this.pnlStartUpInfo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlStartUpInfo.Controls.Add(this.tblInfo);
            this.pnlStartUpInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStartUpInfo.Location = new System.Drawing.Point(3, 61);
            this.pnlStartUpInfo.Name = "pnlStartUpInfo";
            this.pnlStartUpInfo.Size = new System.Drawing.Size(500, 244);
            this.pnlStartUpInfo.TabIndex = 2;
            // 
            // tblInfo
            // 
            this.tblInfo.AutoSize = true;
            this.tblInfo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblInfo.ColumnCount = 1;
            this.tblInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblInfo.Controls.Add(this.pnlText, 0, 0);
            this.tblInfo.Controls.Add(this.pnlSpinner, 0, 1);
            this.tblInfo.Controls.Add(this.pnlError, 0, 2);
            this.tblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblInfo.Location = new System.Drawing.Point(0, 0);
            this.tblInfo.Name = "tblInfo";
            this.tblInfo.RowCount = 3;
            this.tblInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tblInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tblInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 130F));
            this.tblInfo.Size = new System.Drawing.Size(500, 244);
            this.tblInfo.TabIndex = 0;
            // 
            // pnlText
            // 
            this.pnlText.AutoSize = true;
            this.pnlText.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlText.Controls.Add(this.lblStartingText);
            this.pnlText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlText.Location = new System.Drawing.Point(3, 3);
            this.pnlText.Name = "pnlText";
            this.pnlText.Size = new System.Drawing.Size(494, 49);
            this.pnlText.TabIndex = 0;
            // 
            // lblStartingText
            // 
            this.lblStartingText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblStartingText.Font = new System.Drawing.Font("Segoe UI", 19F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblStartingText.Location = new System.Drawing.Point(0, 0);
            this.lblStartingText.Name = "lblStartingText";
            this.lblStartingText.Size = new System.Drawing.Size(494, 49);
            this.lblStartingText.TabIndex = 0;
            this.lblStartingText.Text = "Initializing BrataTo\r\nPlease wait...";
            this.lblStartingText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlSpinner
            // 
            this.pnlSpinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSpinner.Controls.Add(this.picStartUpSpinner);
            this.pnlSpinner.Location = new System.Drawing.Point(3, 62);
            this.pnlSpinner.Name = "pnlSpinner";
            this.pnlSpinner.Size = new System.Drawing.Size(494, 35);
            this.pnlSpinner.TabIndex = 1;
            // 
            // picStartUpSpinner
            // 
            this.picStartUpSpinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.picStartUpSpinner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.picStartUpSpinner.Location = new System.Drawing.Point(215, 0);
            this.picStartUpSpinner.MinimumSize = new System.Drawing.Size(36, 36);
            this.picStartUpSpinner.Name = "picStartUpSpinner";
            this.picStartUpSpinner.Size = new System.Drawing.Size(36, 36);
            this.picStartUpSpinner.TabIndex = 12;
            this.picStartUpSpinner.TabStop = false;
            // 
            // pnlError
            // 
            this.pnlError.AutoSize = true;
            this.pnlError.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlError.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(216)))), ((int)(((byte)(216)))));
            this.pnlError.Controls.Add(this.tblError);
            this.pnlError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlError.Location = new System.Drawing.Point(3, 108);
            this.pnlError.Name = "pnlError";
            this.pnlError.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.pnlError.Size = new System.Drawing.Size(494, 133);
            this.pnlError.TabIndex = 2;
            // 
            // tblError
            // 
            this.tblError.AutoSize = true;
            this.tblError.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblError.ColumnCount = 3;
            this.tblError.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblError.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblError.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblError.Controls.Add(this.lblError, 1, 0);
            this.tblError.Controls.Add(this.lnkSupportEmail, 1, 1);
            this.tblError.Controls.Add(this.btnSaveLogFiles, 1, 2);
            this.tblError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblError.Location = new System.Drawing.Point(0, 10);
            this.tblError.Name = "tblError";
            this.tblError.RowCount = 3;
            this.tblError.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblError.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblError.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblError.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblError.Size = new System.Drawing.Size(494, 113);
            this.tblError.TabIndex = 9;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblError.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
            this.lblError.ForeColor = System.Drawing.Color.Black;
            this.lblError.Location = new System.Drawing.Point(16, 10);
            this.lblError.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.lblError.MaximumSize = new System.Drawing.Size(470, 0);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(461, 45);
            this.lblError.TabIndex = 1;
            this.lblError.Text = resources.GetString("lblError.Text");
            this.lblError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lnkSupportEmail
            // 
            this.lnkSupportEmail.AutoSize = true;
            this.lnkSupportEmail.Dock = System.Windows.Forms.DockStyle.Top;
            this.lnkSupportEmail.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
            this.lnkSupportEmail.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lnkSupportEmail.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(97)))), ((int)(((byte)(165)))));
            this.lnkSupportEmail.Location = new System.Drawing.Point(16, 55);
            this.lnkSupportEmail.Name = "lnkSupportEmail";
            this.lnkSupportEmail.Size = new System.Drawing.Size(461, 15);
            this.lnkSupportEmail.TabIndex = 7;
            this.lnkSupportEmail.TabStop = true;
            this.lnkSupportEmail.Text = "support@vendor.example";
            this.lnkSupportEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnSaveLogFiles
            // 
            this.btnSaveLogFiles.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSaveLogFiles.AutoSize = true;
            this.btnSaveLogFiles.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(97)))), ((int)(((byte)(165)))));
            this.btnSaveLogFiles.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnSaveLogFiles.FlatAppearance.BorderSize = 0;
            this.btnSaveLogFiles.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSaveLogFiles.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSaveLogFiles.ForeColor = System.Drawing.Color.White;
            this.btnSaveLogFiles.Location = new System.Drawing.Point(154, 75);
            this.btnSaveLogFiles.Margin = new System.Windows.Forms.Padding(3, 3, 3, 10);
            this.btnSaveLogFiles.MaximumSize = new System.Drawing.Size(0, 26);
            this.btnSaveLogFiles.MinimumSize = new System.Drawing.Size(100, 0);
            this.btnSaveLogFiles.Name = "btnSaveLogFiles";
            this.btnSaveLogFiles.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.btnSaveLogFiles.Size = new System.Drawing.Size(184, 26);
            this.btnSaveLogFiles.TabIndex = 8;
            this.btnSaveLogFiles.Text = "Save BrataTo Log Files";
            this.btnSaveLogFiles.UseVisualStyleBackColor = false;
            this.btnSaveLogFiles.Click += new System.EventHandler(this.btnSaveLogFiles_Click);
            // 
            // pnlFooter
            // 
            this.pnlFooter.Controls.Add(this.lblLicenseFooter);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFooter.Location = new System.Drawing.Point(3, 347);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(500, 15);
            this.pnlFooter.TabIndex = 3;
            // 
            // lblLicenseFooter
            // 
            this.lblLicenseFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLicenseFooter.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLicenseFooter.Location = new System.Drawing.Point(0, 0);
            this.lblLicenseFooter.Margin = new System.Windows.Forms.Padding(10);
            this.lblLicenseFooter.Name = "lblLicenseFooter";
            this.lblLicenseFooter.Size = new System.Drawing.Size(500, 15);
            this.lblLicenseFooter.TabIndex = 7;
            this.lblLicenseFooter.Text = "©2019 Vendor Ltd";
            this.lblLicenseFooter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // StartUpControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tblMain);
            this.Name = "StartUpControl";
            this.Size = new System.Drawing.Size(506, 365);
            this.tblMain.ResumeLayout(false);
            this.tblMain.PerformLayout();
            this.pnlLogo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picQVSLogo)).EndInit();
            this.pnlStartUpInfo.ResumeLayout(false);
            this.pnlStartUpInfo.PerformLayout();
            this.tblInfo.ResumeLayout(false);
            this.tblInfo.PerformLayout();
            this.pnlText.ResumeLayout(false);
            this.pnlSpinner.ResumeLayout(false);
            this.pnlSpinner.PerformLayout();
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            this.tblError.ResumeLayout(false);
            this.tblError.PerformLayout();
            this.pnlFooter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
