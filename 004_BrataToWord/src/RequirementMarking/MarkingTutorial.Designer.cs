namespace BrataTo.Word.RequirementMarking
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTutorial = new System.Windows.Forms.TableLayoutPanel();
            this.lblIntroText = new System.Windows.Forms.Label();
            this.picAddButton = new System.Windows.Forms.PictureBox();
            this.lblAddButton = new System.Windows.Forms.Label();
            this.lblOr = new System.Windows.Forms.Label();
            this.picAddContext = new System.Windows.Forms.PictureBox();
            this.lblAddContext = new System.Windows.Forms.Label();
            this.tblCentering = new System.Windows.Forms.TableLayoutPanel();
            this.pnlTutorial.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAddButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAddContext)).BeginInit();
            this.tblCentering.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTutorial
            // 
            this.pnlTutorial.AutoSize = true;
            this.pnlTutorial.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTutorial.ColumnCount = 2;
            this.pnlTutorial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.pnlTutorial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlTutorial.Controls.Add(this.lblIntroText, 0, 0);
            this.pnlTutorial.Controls.Add(this.picAddButton, 0, 1);
            this.pnlTutorial.Controls.Add(this.lblAddButton, 1, 1);
            this.pnlTutorial.Controls.Add(this.lblOr, 0, 2);
            this.pnlTutorial.Controls.Add(this.picAddContext, 0, 4);
            this.pnlTutorial.Controls.Add(this.lblAddContext, 1, 4);
            this.pnlTutorial.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pnlTutorial.Location = new System.Drawing.Point(230, 3);
            this.pnlTutorial.MaximumSize = new System.Drawing.Size(480, 0);
            this.pnlTutorial.MinimumSize = new System.Drawing.Size(450, 400);
            this.pnlTutorial.Name = "pnlTutorial";
            this.pnlTutorial.Padding = new System.Windows.Forms.Padding(20, 0, 20, 20);
            this.pnlTutorial.RowCount = 2;
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTutorial.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlTutorial.Size = new System.Drawing.Size(450, 400);
            this.pnlTutorial.TabIndex = 0;
            // 
            // lblIntroText
            // 
            this.lblIntroText.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblIntroText.AutoSize = true;
            this.pnlTutorial.SetColumnSpan(this.lblIntroText, 2);
            this.lblIntroText.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntroText.Location = new System.Drawing.Point(58, 0);
            this.lblIntroText.Name = "lblIntroText";
            this.lblIntroText.Padding = new System.Windows.Forms.Padding(0, 50, 0, 30);
            this.lblIntroText.Size = new System.Drawing.Size(333, 102);
            this.lblIntroText.TabIndex = 0;
            this.lblIntroText.Text = "Mark your requirements to begin…";
            this.lblIntroText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picAddButton
            // 
            this.picAddButton.Dock = System.Windows.Forms.DockStyle.Top;
            this.picAddButton.Image = global::BrataTo.Word.Properties.Resources.Tutorial_MarkButton;
            this.picAddButton.Location = new System.Drawing.Point(23, 105);
            this.picAddButton.MaximumSize = new System.Drawing.Size(0, 100);
            this.picAddButton.Name = "picAddButton";
            this.picAddButton.Size = new System.Drawing.Size(144, 100);
            this.picAddButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAddButton.TabIndex = 4;
            this.picAddButton.TabStop = false;
            // 
            // lblAddButton
            // 
            this.lblAddButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAddButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAddButton.Location = new System.Drawing.Point(173, 102);
            this.lblAddButton.Name = "lblAddButton";
            this.lblAddButton.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblAddButton.Size = new System.Drawing.Size(254, 120);
            this.lblAddButton.TabIndex = 3;
            this.lblAddButton.Text = "Select a single or multi-paragraph requirement and press “Mark” in the ribbon. Cho" +
    "ose the option for either single, multiple, I.D.\'s, or table requirements.";
            // 
            // lblOr
            // 
            this.pnlTutorial.SetColumnSpan(this.lblOr, 2);
            this.lblOr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblOr.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOr.Location = new System.Drawing.Point(23, 222);
            this.lblOr.Margin = new System.Windows.Forms.Padding(3, 0, 3, 8);
            this.lblOr.Name = "lblOr";
            this.lblOr.Size = new System.Drawing.Size(404, 60);
            this.lblOr.TabIndex = 1;
            this.lblOr.Text = "OR";
            this.lblOr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // picAddContext
            // 
            this.picAddContext.Dock = System.Windows.Forms.DockStyle.Top;
            this.picAddContext.Image = global::BrataTo.Word.Properties.Resources.Tutorial_MarkContext;
            this.picAddContext.Location = new System.Drawing.Point(23, 293);
            this.picAddContext.MaximumSize = new System.Drawing.Size(236, 152);
            this.picAddContext.Name = "picAddContext";
            this.picAddContext.Size = new System.Drawing.Size(144, 84);
            this.picAddContext.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAddContext.TabIndex = 5;
            this.picAddContext.TabStop = false;
            // 
            // lblAddContext
            // 
            this.lblAddContext.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAddContext.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAddContext.Location = new System.Drawing.Point(173, 290);
            this.lblAddContext.Name = "lblAddContext";
            this.lblAddContext.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblAddContext.Size = new System.Drawing.Size(254, 90);
            this.lblAddContext.TabIndex = 2;
            this.lblAddContext.Text = "Right-click on your selected text. Choose the option for either single, multiple," +
    " I.D.\'s, or table requirements.";
            // 
            // tblCentering
            // 
            this.tblCentering.ColumnCount = 3;
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblCentering.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCentering.Controls.Add(this.pnlTutorial, 1, 0);
            this.tblCentering.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblCentering.Location = new System.Drawing.Point(0, 0);
            this.tblCentering.Margin = new System.Windows.Forms.Padding(0);
            this.tblCentering.Name = "tblCentering";
            this.tblCentering.RowCount = 2;
            this.tblCentering.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblCentering.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblCentering.Size = new System.Drawing.Size(910, 600);
            this.tblCentering.TabIndex = 1;
            this.tblCentering.Paint += new System.Windows.Forms.PaintEventHandler(this.tblCentering_Paint);
            // 
            // MarkingTutorial
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CausesValidation = false;
            this.Controls.Add(this.tblCentering);
            this.ForeColor = System.Drawing.Color.Black;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "MarkingTutorial";
            this.Size = new System.Drawing.Size(910, 600);
            this.pnlTutorial.ResumeLayout(false);
            this.pnlTutorial.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAddButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAddContext)).EndInit();
            this.tblCentering.ResumeLayout(false);
            this.tblCentering.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel pnlTutorial;
        private System.Windows.Forms.Label lblIntroText;
        private System.Windows.Forms.PictureBox picAddButton;
        private System.Windows.Forms.Label lblAddButton;
        private System.Windows.Forms.Label lblOr;
        private System.Windows.Forms.PictureBox picAddContext;
        private System.Windows.Forms.Label lblAddContext;
        private System.Windows.Forms.TableLayoutPanel tblCentering;
    }
}
