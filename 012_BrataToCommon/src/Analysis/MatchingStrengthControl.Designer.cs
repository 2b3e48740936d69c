namespace BrataTo.Common.Analysis
{
    partial class MatchingStrengthControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchingStrengthControl));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.matchingStrengthLabel = new System.Windows.Forms.Label();
            this.sliderPanel = new System.Windows.Forms.Panel();
            this.matchingStrengthSlider = new ThirdParty.Controls.ColorSlider.ColorSlider();
            this.matchingStrengthLessLabel = new System.Windows.Forms.Label();
            this.matchingStrengthMoreLabel = new System.Windows.Forms.Label();
            this.matchingStrengthTextBox = new System.Windows.Forms.MaskedTextBox();
            this.tableLayoutPanel.SuspendLayout();
            this.sliderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 118F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tableLayoutPanel.Controls.Add(this.matchingStrengthLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.sliderPanel, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.matchingStrengthTextBox, 2, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(387, 36);
            this.tableLayoutPanel.TabIndex = 7;
            // 
            // matchingStrengthLabel
            // 
            this.matchingStrengthLabel.AutoSize = true;
            this.matchingStrengthLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.matchingStrengthLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.matchingStrengthLabel.ForeColor = System.Drawing.Color.White;
            this.matchingStrengthLabel.Location = new System.Drawing.Point(13, 0);
            this.matchingStrengthLabel.Margin = new System.Windows.Forms.Padding(0);
            this.matchingStrengthLabel.Name = "matchingStrengthLabel";
            this.matchingStrengthLabel.Size = new System.Drawing.Size(105, 36);
            this.matchingStrengthLabel.TabIndex = 5;
            this.matchingStrengthLabel.Text = "Matching Strength";
            this.matchingStrengthLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sliderPanel
            // 
            this.sliderPanel.Controls.Add(this.matchingStrengthSlider);
            this.sliderPanel.Controls.Add(this.matchingStrengthLessLabel);
            this.sliderPanel.Controls.Add(this.matchingStrengthMoreLabel);
            this.sliderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sliderPanel.Location = new System.Drawing.Point(121, 3);
            this.sliderPanel.Name = "sliderPanel";
            this.sliderPanel.Size = new System.Drawing.Size(219, 30);
            this.sliderPanel.TabIndex = 8;
            // 
            // matchingStrengthSlider
            // 
            this.matchingStrengthSlider.BackColor = System.Drawing.Color.Transparent;
            this.matchingStrengthSlider.BarOuterColor = System.Drawing.Color.DarkSlateBlue;
            this.matchingStrengthSlider.BorderRoundRectSize = new System.Drawing.Size(8, 8);
            this.matchingStrengthSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.matchingStrengthSlider.ElapsedInnerColor = System.Drawing.Color.White;
            this.matchingStrengthSlider.ElapsedOuterColor = System.Drawing.Color.White;
            this.matchingStrengthSlider.LargeChange = 5u;
            this.matchingStrengthSlider.Location = new System.Drawing.Point(23, 0);
            this.matchingStrengthSlider.Name = "matchingStrengthSlider";
            this.matchingStrengthSlider.Size = new System.Drawing.Size(166, 30);
            this.matchingStrengthSlider.SmallChange = 1u;
            this.matchingStrengthSlider.TabIndex = 4;
            this.matchingStrengthSlider.ThumbImage = ((System.Drawing.Image)(resources.GetObject("matchingStrengthSlider.ThumbImage")));
            this.matchingStrengthSlider.ThumbRoundRectSize = new System.Drawing.Size(8, 8);
            this.matchingStrengthSlider.ThumbSize = 25;
            this.matchingStrengthSlider.ValueChanged += new System.EventHandler(this.matchingStrengthSlider_ValueChanged);
            // 
            // matchingStrengthLessLabel
            // 
            this.matchingStrengthLessLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.matchingStrengthLessLabel.Font = new System.Drawing.Font("Segoe UI", 7F, System.Drawing.FontStyle.Bold);
            this.matchingStrengthLessLabel.ForeColor = System.Drawing.Color.White;
            this.matchingStrengthLessLabel.Location = new System.Drawing.Point(0, 0);
            this.matchingStrengthLessLabel.Margin = new System.Windows.Forms.Padding(0);
            this.matchingStrengthLessLabel.Name = "matchingStrengthLessLabel";
            this.matchingStrengthLessLabel.Size = new System.Drawing.Size(23, 30);
            this.matchingStrengthLessLabel.TabIndex = 2;
            this.matchingStrengthLessLabel.Text = "Less";
            this.matchingStrengthLessLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // matchingStrengthMoreLabel
            // 
            this.matchingStrengthMoreLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.matchingStrengthMoreLabel.Font = new System.Drawing.Font("Segoe UI", 7F, System.Drawing.FontStyle.Bold);
            this.matchingStrengthMoreLabel.ForeColor = System.Drawing.Color.White;
            this.matchingStrengthMoreLabel.Location = new System.Drawing.Point(189, 0);
            this.matchingStrengthMoreLabel.Margin = new System.Windows.Forms.Padding(0);
            this.matchingStrengthMoreLabel.Name = "matchingStrengthMoreLabel";
            this.matchingStrengthMoreLabel.Size = new System.Drawing.Size(30, 30);
            this.matchingStrengthMoreLabel.TabIndex = 3;
            this.matchingStrengthMoreLabel.Text = "More";
            this.matchingStrengthMoreLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // matchingStrengthTextBox
            // 
            this.matchingStrengthTextBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.matchingStrengthTextBox.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.matchingStrengthTextBox.Location = new System.Drawing.Point(352, 8);
            this.matchingStrengthTextBox.Margin = new System.Windows.Forms.Padding(0);
            this.matchingStrengthTextBox.Mask = "990%";
            this.matchingStrengthTextBox.MaximumSize = new System.Drawing.Size(25, 4);
            this.matchingStrengthTextBox.MinimumSize = new System.Drawing.Size(4, 20);
            this.matchingStrengthTextBox.Name = "matchingStrengthTextBox";
            this.matchingStrengthTextBox.PromptChar = ' ';
            this.matchingStrengthTextBox.Size = new System.Drawing.Size(25, 20);
            this.matchingStrengthTextBox.TabIndex = 6;
            this.matchingStrengthTextBox.Text = " 75";
            this.matchingStrengthTextBox.TextMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            this.matchingStrengthTextBox.Enter += new System.EventHandler(this.matchingStrengthTextBox_Enter);
            this.matchingStrengthTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.matchingStrengthTextBox_KeyPress);
            this.matchingStrengthTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.matchingStrengthTextBox_Validating);
            this.matchingStrengthTextBox.Validated += new System.EventHandler(this.matchingStrengthTextBox_Validated);
            // 
            // MatchingStrengthControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "MatchingStrengthControl";
            this.Size = new System.Drawing.Size(387, 36);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.sliderPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Label matchingStrengthLabel;
        private System.Windows.Forms.MaskedTextBox matchingStrengthTextBox;
        private System.Windows.Forms.Label matchingStrengthLessLabel;
        private System.Windows.Forms.Label matchingStrengthMoreLabel;
        private System.Windows.Forms.Panel sliderPanel;
        private ThirdParty.Controls.ColorSlider.ColorSlider matchingStrengthSlider;
    }
}
