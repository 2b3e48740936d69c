namespace BrataTo.Common.Controls.Similarity
{
    partial class RequirementSimilarityDiffControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tblTextDiff = new System.Windows.Forms.TableLayoutPanel();
            this.tblContent = new System.Windows.Forms.TableLayoutPanel();
            this.tblTextBoxes = new System.Windows.Forms.TableLayoutPanel();
            this.matchedRequirementRichTextBox = new System.Windows.Forms.RichTextBox();
            this.parentRequirementRichTextBox = new System.Windows.Forms.RichTextBox();
            this.tblFooter = new System.Windows.Forms.TableLayoutPanel();
            this.lblMatchingStrengthValue = new BrataTo.Controls.Labels.QvsLabel();
            this.lblMatchingStrength = new BrataTo.Controls.Labels.QvsLabel();
            this.tblTextDiff.SuspendLayout();
            this.tblContent.SuspendLayout();
            this.tblTextBoxes.SuspendLayout();
            this.tblFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblTextDiff
            // 
            this.tblTextDiff.AutoSize = true;
            this.tblTextDiff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblTextDiff.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.tblTextDiff.ColumnCount = 2;
            this.tblTextDiff.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblTextDiff.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblTextDiff.Controls.Add(this.tblContent, 1, 0);
            this.tblTextDiff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblTextDiff.Location = new System.Drawing.Point(0, 0);
            this.tblTextDiff.Name = "tblTextDiff";
            this.tblTextDiff.RowCount = 1;
            this.tblTextDiff.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblTextDiff.Size = new System.Drawing.Size(274, 53);
            this.tblTextDiff.TabIndex = 0;
            // 
            // tblContent
            // 
            this.tblContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tblContent.AutoSize = true;
            this.tblContent.ColumnCount = 1;
            this.tblContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblContent.Controls.Add(this.tblTextBoxes, 0, 0);
            this.tblContent.Controls.Add(this.tblFooter, 0, 1);
            this.tblContent.Location = new System.Drawing.Point(3, 3);
            this.tblContent.Name = "tblContent";
            this.tblContent.RowCount = 2;
            this.tblContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tblContent.Size = new System.Drawing.Size(268, 47);
            this.tblContent.TabIndex = 0;
            // 
            // tblTextBoxes
            // 
            this.tblTextBoxes.AutoSize = true;
            this.tblTextBoxes.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblTextBoxes.ColumnCount = 2;
            this.tblTextBoxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblTextBoxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblTextBoxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblTextBoxes.Controls.Add(this.matchedRequirementRichTextBox, 1, 0);
            this.tblTextBoxes.Controls.Add(this.parentRequirementRichTextBox, 0, 0);
            this.tblTextBoxes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblTextBoxes.Location = new System.Drawing.Point(3, 3);
            this.tblTextBoxes.Name = "tblTextBoxes";
            this.tblTextBoxes.RowCount = 1;
            this.tblTextBoxes.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblTextBoxes.Size = new System.Drawing.Size(262, 16);
            this.tblTextBoxes.TabIndex = 0;
            // 
            // matchedRequirementRichTextBox
            // 
            this.matchedRequirementRichTextBox.BackColor = System.Drawing.Color.White;
            this.matchedRequirementRichTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.matchedRequirementRichTextBox.Location = new System.Drawing.Point(134, 3);
            this.matchedRequirementRichTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.matchedRequirementRichTextBox.Name = "matchedRequirementRichTextBox";
            this.matchedRequirementRichTextBox.ReadOnly = true;
            this.matchedRequirementRichTextBox.Size = new System.Drawing.Size(118, 10);
            this.matchedRequirementRichTextBox.TabIndex = 1;
            this.matchedRequirementRichTextBox.Text = "";
            // 
            // parentRequirementRichTextBox
            // 
            this.parentRequirementRichTextBox.BackColor = System.Drawing.Color.White;
            this.parentRequirementRichTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.parentRequirementRichTextBox.Location = new System.Drawing.Point(3, 3);
            this.parentRequirementRichTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.parentRequirementRichTextBox.Name = "parentRequirementRichTextBox";
            this.parentRequirementRichTextBox.ReadOnly = true;
            this.parentRequirementRichTextBox.Size = new System.Drawing.Size(118, 10);
            this.parentRequirementRichTextBox.TabIndex = 0;
            this.parentRequirementRichTextBox.Text = "";
            // 
            // tblFooter
            // 
            this.tblFooter.AutoSize = true;
            this.tblFooter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblFooter.ColumnCount = 2;
            this.tblFooter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblFooter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblFooter.Controls.Add(this.lblMatchingStrengthValue, 1, 0);
            this.tblFooter.Controls.Add(this.lblMatchingStrength, 0, 0);
            this.tblFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblFooter.Location = new System.Drawing.Point(3, 25);
            this.tblFooter.Name = "tblFooter";
            this.tblFooter.RowCount = 1;
            this.tblFooter.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblFooter.Size = new System.Drawing.Size(262, 19);
            this.tblFooter.TabIndex = 1;
            // 
            // lblMatchingStrengthValue
            // 
            this.lblMatchingStrengthValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMatchingStrengthValue.AutoSize = true;
            this.lblMatchingStrengthValue.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMatchingStrengthValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(26)))), ((int)(((byte)(43)))));
            this.lblMatchingStrengthValue.Location = new System.Drawing.Point(115, 2);
            this.lblMatchingStrengthValue.Margin = new System.Windows.Forms.Padding(0);
            this.lblMatchingStrengthValue.Name = "lblMatchingStrengthValue";
            this.lblMatchingStrengthValue.Size = new System.Drawing.Size(27, 15);
            this.lblMatchingStrengthValue.TabIndex = 3;
            this.lblMatchingStrengthValue.Text = "{ 0 }";
            // 
            // lblMatchingStrength
            // 
            this.lblMatchingStrength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMatchingStrength.AutoSize = true;
            this.lblMatchingStrength.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMatchingStrength.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(26)))), ((int)(((byte)(43)))));
            this.lblMatchingStrength.Location = new System.Drawing.Point(3, 2);
            this.lblMatchingStrength.Name = "lblMatchingStrength";
            this.lblMatchingStrength.Size = new System.Drawing.Size(109, 15);
            this.lblMatchingStrength.TabIndex = 2;
            this.lblMatchingStrength.Text = "Matching Strength:";
            // 
            // RequirementSimilarityDiffControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tblTextDiff);
            this.Name = "RequirementSimilarityDiffControl";
            this.Size = new System.Drawing.Size(274, 53);
            this.tblTextDiff.ResumeLayout(false);
            this.tblTextDiff.PerformLayout();
            this.tblContent.ResumeLayout(false);
            this.tblContent.PerformLayout();
            this.tblTextBoxes.ResumeLayout(false);
            this.tblFooter.ResumeLayout(false);
            this.tblFooter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblTextDiff;
        private System.Windows.Forms.TableLayoutPanel tblContent;
        private System.Windows.Forms.TableLayoutPanel tblTextBoxes;
        private System.Windows.Forms.RichTextBox parentRequirementRichTextBox;
        private System.Windows.Forms.TableLayoutPanel tblFooter;
        private BrataTo.Controls.Labels.QvsLabel lblMatchingStrength;
        private BrataTo.Controls.Labels.QvsLabel lblMatchingStrengthValue;
        private System.Windows.Forms.RichTextBox matchedRequirementRichTextBox;
    }
}
