namespace BrataTo.Excel.RequirementMarking
{
    partial class MarkingTutorial
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TableLayoutPanel tblCentering;
        private System.Windows.Forms.TableLayoutPanel pnlTutorial;
        private System.Windows.Forms.Label lblAddButton;
        private System.Windows.Forms.Label lblIntroText;
        private System.Windows.Forms.PictureBox picSingleSelect;
        private System.Windows.Forms.PictureBox picMultiSelect;
        private System.Windows.Forms.Label lblOr;
        private System.Windows.Forms.PictureBox picAddButton;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkingTutorial));
            this.tblCentering = new System.Windows.Forms.TableLayoutPanel();
            this.pnlTutorial = new System.Windows.Forms.TableLayoutPanel();
            this.lblAddButton = new System.Windows.Forms.Label();
            this.lblIntroText = new System.Windows.Forms.Label();
            this.lblOr = new System.Windows.Forms.Label();
            this.picAddButton = new System.Windows.Forms.PictureBox();
            this.picSingleSelect = new System.Windows.Forms.PictureBox();
            this.picMultiSelect = new System.Windows.Forms.PictureBox();
            this.tblCentering.SuspendLayout();
            this.pnlTutorial.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAddButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSingleSelect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMultiSelect)).BeginInit();
            this.SuspendLayout();
            // 
            // tblCentering
            // 
            this.tblCentering.BackColor = System.Drawing.SystemColors.Control;
            this.tblCentering.ColumnCount = 3;
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCentering.Controls.Add(this.pnlTutorial, 1, 0);
            this.tblCentering.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblCentering.Location = new System.Drawing.Point(0, 0);
            this.tblCentering.Margin = new System.Windows.Forms.Padding(0);
            this.tblCentering.Name = "tblCentering";
            this.tblCentering.RowCount = 2;
            this.tblCentering.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tblCentering.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tblCentering.Size = new System.Drawing.Size(910, 600);
            this.tblCentering.TabIndex = 2;
            // 
            // pnlTutorial
            // 
            this.pnlTutorial.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTutorial.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTutorial.ColumnCount = 3;
            this.pnlTutorial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 37.03041F));
            this.pnlTutorial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25.93917F));
            this.pnlTutorial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 37.03041F));
            this.pnlTutorial.Controls.Add(this.lblAddButton, 0, 2);
            this.pnlTutorial.Controls.Add(this.lblIntroText, 0, 0);
            this.pnlTutorial.Controls.Add(this.lblOr, 1, 1);
            this.pnlTutorial.Controls.Add(this.picAddButton, 0, 3);
            this.pnlTutorial.Controls.Add(this.picSingleSelect, 0, 1);
            this.pnlTutorial.Controls.Add(this.picMultiSelect, 2, 1);
            this.pnlTutorial.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pnlTutorial.Location = new System.Drawing.Point(155, 3);
            this.pnlTutorial.MaximumSize = new System.Drawing.Size(600, 0);
            this.pnlTutorial.MinimumSize = new System.Drawing.Size(450, 400);
            this.pnlTutorial.Name = "pnlTutorial";
            this.pnlTutorial.Padding = new System.Windows.Forms.Padding(20, 0, 20, 20);
            this.pnlTutorial.RowCount = 5;
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlTutorial.Size = new System.Drawing.Size(600, 400);
            this.pnlTutorial.TabIndex = 0;
            // 
            // lblAddButton
            // 
            this.lblAddButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblAddButton.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTutorial.SetColumnSpan(this.lblAddButton, 3);
            this.lblAddButton.Font = new System.Drawing.Font("Arial", 12F);
            this.lblAddButton.Location = new System.Drawing.Point(24, 157);
            this.lblAddButton.Name = "lblAddButton";
            this.lblAddButton.Padding = new System.Windows.Forms.Padding(0, 20, 0, 20);
            this.lblAddButton.Size = new System.Drawing.Size(552, 60);
            this.lblAddButton.TabIndex = 13;
            this.lblAddButton.Text = "Select cells to be marked as requirements and press \"Mark\" in the ribbon.";
            this.lblAddButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblIntroText
            // 
            this.lblIntroText.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblIntroText.AutoSize = true;
            this.lblIntroText.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTutorial.SetColumnSpan(this.lblIntroText, 3);
            this.lblIntroText.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntroText.Location = new System.Drawing.Point(135, 0);
            this.lblIntroText.Name = "lblIntroText";
            this.lblIntroText.Padding = new System.Windows.Forms.Padding(0, 20, 0, 20);
            this.lblIntroText.Size = new System.Drawing.Size(329, 62);
            this.lblIntroText.TabIndex = 0;
            this.lblIntroText.Text = "Mark your requirements to begin...";
            this.lblIntroText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblOr
            // 
            this.lblOr.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblOr.AutoSize = true;
            this.lblOr.BackColor = System.Drawing.SystemColors.Control;
            this.lblOr.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold);
            this.lblOr.Location = new System.Drawing.Point(280, 98);
            this.lblOr.Name = "lblOr";
            this.lblOr.Size = new System.Drawing.Size(38, 22);
            this.lblOr.TabIndex = 8;
            this.lblOr.Text = "OR";
            // 
            // picAddButton
            // 
            this.picAddButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pnlTutorial.SetColumnSpan(this.picAddButton, 3);
            this.picAddButton.Image = ((System.Drawing.Image)(resources.GetObject("picAddButton.Image")));
            this.picAddButton.Location = new System.Drawing.Point(227, 220);
            this.picAddButton.Name = "picAddButton";
            this.picAddButton.Size = new System.Drawing.Size(146, 80);
            this.picAddButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picAddButton.TabIndex = 14;
            this.picAddButton.TabStop = false;
            // 
            // picSingleSelect
            // 
            this.picSingleSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picSingleSelect.Image = ((System.Drawing.Image)(resources.GetObject("picSingleSelect.Image")));
            this.picSingleSelect.Location = new System.Drawing.Point(105, 65);
            this.picSingleSelect.Name = "picSingleSelect";
            this.picSingleSelect.Size = new System.Drawing.Size(119, 89);
            this.picSingleSelect.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picSingleSelect.TabIndex = 6;
            this.picSingleSelect.TabStop = false;
            // 
            // picMultiSelect
            // 
            this.picMultiSelect.Image = ((System.Drawing.Image)(resources.GetObject("picMultiSelect.Image")));
            this.picMultiSelect.Location = new System.Drawing.Point(375, 65);
            this.picMultiSelect.Name = "picMultiSelect";
            this.picMultiSelect.Size = new System.Drawing.Size(117, 89);
            this.picMultiSelect.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picMultiSelect.TabIndex = 7;
            this.picMultiSelect.TabStop = false;
            // 
            // MarkingTutorial
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CausesValidation = false;
            this.Controls.Add(this.tblCentering);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "MarkingTutorial";
            this.Size = new System.Drawing.Size(910, 600);
            this.tblCentering.ResumeLayout(false);
            this.pnlTutorial.ResumeLayout(false);
            this.pnlTutorial.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAddButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSingleSelect)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMultiSelect)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
