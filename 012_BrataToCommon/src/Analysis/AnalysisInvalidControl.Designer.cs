namespace BrataTo.Common.Analysis
{
    partial class AnalysisInvalidControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.MessagePanel = new System.Windows.Forms.Panel();
            this.RerunAnalysisButton = new System.Windows.Forms.Button();
            this.rerunAnalysisLabel = new System.Windows.Forms.Label();
            this.analysisInvalidMessageLabel = new System.Windows.Forms.Label();
            this.analysisInvalidCaptionLabel = new System.Windows.Forms.Label();
            this.pictureBoxPanel = new System.Windows.Forms.Panel();
            this.sideXpictureBox = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel.SuspendLayout();
            this.MessagePanel.SuspendLayout();
            this.pictureBoxPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sideXpictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.MessagePanel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.pictureBoxPanel, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 220F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(692, 737);
            this.tableLayoutPanel.TabIndex = 2;
            // 
            // MessagePanel
            // 
            this.MessagePanel.Controls.Add(this.RerunAnalysisButton);
            this.MessagePanel.Controls.Add(this.rerunAnalysisLabel);
            this.MessagePanel.Controls.Add(this.analysisInvalidMessageLabel);
            this.MessagePanel.Controls.Add(this.analysisInvalidCaptionLabel);
            this.MessagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MessagePanel.Location = new System.Drawing.Point(3, 3);
            this.MessagePanel.Name = "MessagePanel";
            this.MessagePanel.Size = new System.Drawing.Size(686, 214);
            this.MessagePanel.TabIndex = 1;
            // 
            // RerunAnalysisButton
            // 
            this.RerunAnalysisButton.AutoSize = true;
            this.RerunAnalysisButton.BackColor = System.Drawing.Color.FromArgb(50, 97, 165);
            this.RerunAnalysisButton.FlatAppearance.BorderSize = 0;
            this.RerunAnalysisButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RerunAnalysisButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RerunAnalysisButton.ForeColor = System.Drawing.Color.White;
            this.RerunAnalysisButton.Location = new System.Drawing.Point(42, 184);
            this.RerunAnalysisButton.Margin = new System.Windows.Forms.Padding(5, 5, 0, 10);
            this.RerunAnalysisButton.Name = "RerunAnalysisButton";
            this.RerunAnalysisButton.Size = new System.Drawing.Size(102, 26);
            this.RerunAnalysisButton.TabIndex = 4;
            this.RerunAnalysisButton.Text = "Reanalyze All";
            this.RerunAnalysisButton.UseVisualStyleBackColor = false;
            this.RerunAnalysisButton.Click += new System.EventHandler(this.RerunAnalysisButton_Click);
            // 
            // rerunAnalysisLabel
            // 
            this.rerunAnalysisLabel.AutoSize = true;
            this.rerunAnalysisLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rerunAnalysisLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rerunAnalysisLabel.Location = new System.Drawing.Point(39, 141);
            this.rerunAnalysisLabel.Name = "rerunAnalysisLabel";
            this.rerunAnalysisLabel.Size = new System.Drawing.Size(270, 17);
            this.rerunAnalysisLabel.TabIndex = 1;
            this.rerunAnalysisLabel.Text = "Please Reanalyze All to update the results.";
            // 
            // analysisInvalidMessageLabel
            // 
            this.analysisInvalidMessageLabel.AutoSize = true;
            this.analysisInvalidMessageLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.analysisInvalidMessageLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.analysisInvalidMessageLabel.Location = new System.Drawing.Point(39, 87);
            this.analysisInvalidMessageLabel.MaximumSize = new System.Drawing.Size(500, 0);
            this.analysisInvalidMessageLabel.Name = "analysisInvalidMessageLabel";
            this.analysisInvalidMessageLabel.Size = new System.Drawing.Size(495, 34);
            this.analysisInvalidMessageLabel.TabIndex = 1;
            this.analysisInvalidMessageLabel.Text = "Some requirements have been removed or have been individually reanalyzed since the last analysis, making these results no longer valid.";
            // 
            // analysisInvalidCaptionLabel
            // 
            this.analysisInvalidCaptionLabel.AutoSize = true;
            this.analysisInvalidCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.analysisInvalidCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(251, 64, 0);
            this.analysisInvalidCaptionLabel.Location = new System.Drawing.Point(37, 52);
            this.analysisInvalidCaptionLabel.Name = "analysisInvalidCaptionLabel";
            this.analysisInvalidCaptionLabel.Size = new System.Drawing.Size(148, 25);
            this.analysisInvalidCaptionLabel.TabIndex = 0;
            this.analysisInvalidCaptionLabel.Text = "Invalid Analysis";
            // 
            // pictureBoxPanel
            // 
            this.pictureBoxPanel.Controls.Add(this.sideXpictureBox);
            this.pictureBoxPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxPanel.Location = new System.Drawing.Point(0, 220);
            this.pictureBoxPanel.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxPanel.Name = "pictureBoxPanel";
            this.pictureBoxPanel.Size = new System.Drawing.Size(692, 517);
            this.pictureBoxPanel.TabIndex = 5;
            this.pictureBoxPanel.SizeChanged += new System.EventHandler(this.pictureBoxPanel_SizeChanged);
            // 
            // sideXpictureBox
            // 
            this.sideXpictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sideXpictureBox.Image = global::BrataTo.Common.Properties.Resources.Analysis_Invalid;
            this.sideXpictureBox.Location = new System.Drawing.Point(392, 217);
            this.sideXpictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.sideXpictureBox.Name = "sideXpictureBox";
            this.sideXpictureBox.Size = new System.Drawing.Size(300, 300);
            this.sideXpictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.sideXpictureBox.TabIndex = 0;
            this.sideXpictureBox.TabStop = false;
            // 
            // AnalysisInvalidControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "AnalysisInvalidControl";
            this.Size = new System.Drawing.Size(692, 737);
            this.tableLayoutPanel.ResumeLayout(false);
            this.MessagePanel.ResumeLayout(false);
            this.MessagePanel.PerformLayout();
            this.pictureBoxPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sideXpictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Panel MessagePanel;
        private System.Windows.Forms.Button RerunAnalysisButton;
        private System.Windows.Forms.Label rerunAnalysisLabel;
        private System.Windows.Forms.Label analysisInvalidMessageLabel;
        private System.Windows.Forms.Label analysisInvalidCaptionLabel;
        private System.Windows.Forms.Panel pictureBoxPanel;
        private System.Windows.Forms.PictureBox sideXpictureBox;
    }
}
