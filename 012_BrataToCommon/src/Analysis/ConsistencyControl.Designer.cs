namespace BrataTo.Common.Analysis
{
    partial class ConsistencyControl
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tblMain = new System.Windows.Forms.TableLayoutPanel();
            this.headerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lblConsistencyMessage = new System.Windows.Forms.Label();
            this.btnUnits = new System.Windows.Forms.Button();
            this.btnTerms = new System.Windows.Forms.Button();
            this.ConsistencyMatchingStrengthControl = new BrataTo.Common.Analysis.MatchingStrengthControl();
            this.pnlContent = new System.Windows.Forms.Panel();
            this.analysisInvalidControl = new BrataTo.Common.Analysis.AnalysisInvalidControl();
            this.analysisCancelledControl = new BrataTo.Common.Analysis.AnalysisCancelledControl();
            this.analysisErrorControl = new BrataTo.Common.Analysis.AnalysisErrorControl();
            this.unitConsistencyControl = new BrataTo.Common.Analysis.UnitAnalysis.UnitConsistencyControl();
            this.termConsistencyControl = new BrataTo.Common.Analysis.TermAnalysis.TermConsistencyControl();
            this.tblMain.SuspendLayout();
            this.headerTableLayoutPanel.SuspendLayout();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblMain
            // 
            this.tblMain.ColumnCount = 1;
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.Controls.Add(this.headerTableLayoutPanel, 0, 0);
            this.tblMain.Controls.Add(this.pnlContent, 0, 1);
            this.tblMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMain.Location = new System.Drawing.Point(0, 0);
            this.tblMain.Margin = new System.Windows.Forms.Padding(0);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 2;
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblMain.Size = new System.Drawing.Size(727, 540);
            this.tblMain.TabIndex = 0;
            // 
            // headerTableLayoutPanel
            // 
            this.headerTableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(6)))), ((int)(((byte)(196)))), ((int)(((byte)(188)))));
            this.headerTableLayoutPanel.ColumnCount = 4;
            this.headerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.headerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 135F));
            this.headerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 135F));
            this.headerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.headerTableLayoutPanel.Controls.Add(this.lblConsistencyMessage, 0, 0);
            this.headerTableLayoutPanel.Controls.Add(this.btnUnits, 1, 0);
            this.headerTableLayoutPanel.Controls.Add(this.btnTerms, 2, 0);
            this.headerTableLayoutPanel.Controls.Add(this.ConsistencyMatchingStrengthControl, 3, 0);
            this.headerTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.headerTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.headerTableLayoutPanel.Name = "headerTableLayoutPanel";
            this.headerTableLayoutPanel.RowCount = 1;
            this.headerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.headerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.headerTableLayoutPanel.Size = new System.Drawing.Size(727, 40);
            this.headerTableLayoutPanel.TabIndex = 3;
            // 
            // lblConsistencyMessage
            // 
            this.lblConsistencyMessage.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblConsistencyMessage.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.lblConsistencyMessage.Location = new System.Drawing.Point(3, 0);
            this.lblConsistencyMessage.Name = "lblConsistencyMessage";
            this.lblConsistencyMessage.Size = new System.Drawing.Size(170, 40);
            this.lblConsistencyMessage.TabIndex = 4;
            this.lblConsistencyMessage.Text = "Consistency Analysis";
            this.lblConsistencyMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConsistencyMessage.Visible = false;
            // 
            // btnUnits
            // 
            this.btnUnits.BackColor = System.Drawing.Color.White;
            this.btnUnits.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnUnits.Enabled = false;
            this.btnUnits.FlatAppearance.BorderSize = 0;
            this.btnUnits.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUnits.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUnits.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(6)))), ((int)(((byte)(196)))), ((int)(((byte)(188)))));
            this.btnUnits.Location = new System.Drawing.Point(186, 5);
            this.btnUnits.Margin = new System.Windows.Forms.Padding(10, 5, 0, 5);
            this.btnUnits.Name = "btnUnits";
            this.btnUnits.Size = new System.Drawing.Size(125, 30);
            this.btnUnits.TabIndex = 0;
            this.btnUnits.Text = "Units";
            this.btnUnits.UseVisualStyleBackColor = false;
            this.btnUnits.EnabledChanged += new System.EventHandler(this.btnUnits_EnabledChanged);
            this.btnUnits.Click += new System.EventHandler(this.btnUnits_Click);
            this.btnUnits.Paint += new System.Windows.Forms.PaintEventHandler(this.btnUnits_Paint);
            // 
            // btnTerms
            // 
            this.btnTerms.BackColor = System.Drawing.Color.White;
            this.btnTerms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTerms.Enabled = false;
            this.btnTerms.FlatAppearance.BorderSize = 0;
            this.btnTerms.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTerms.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTerms.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(6)))), ((int)(((byte)(196)))), ((int)(((byte)(188)))));
            this.btnTerms.Location = new System.Drawing.Point(311, 5);
            this.btnTerms.Margin = new System.Windows.Forms.Padding(0, 5, 10, 5);
            this.btnTerms.Name = "btnTerms";
            this.btnTerms.Size = new System.Drawing.Size(125, 30);
            this.btnTerms.TabIndex = 1;
            this.btnTerms.Text = "Terms";
            this.btnTerms.UseVisualStyleBackColor = false;
            this.btnTerms.EnabledChanged += new System.EventHandler(this.btnTerms_EnabledChanged);
            this.btnTerms.Click += new System.EventHandler(this.btnTerms_Click);
            this.btnTerms.Paint += new System.Windows.Forms.PaintEventHandler(this.btnTerms_Paint);
            // 
            // ConsistencyMatchingStrengthControl
            // 
            this.ConsistencyMatchingStrengthControl.Color = System.Drawing.Color.Teal;
            this.ConsistencyMatchingStrengthControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConsistencyMatchingStrengthControl.Location = new System.Drawing.Point(449, 3);
            this.ConsistencyMatchingStrengthControl.MinimumStrength = 0;
            this.ConsistencyMatchingStrengthControl.Name = "ConsistencyMatchingStrengthControl";
            this.ConsistencyMatchingStrengthControl.Size = new System.Drawing.Size(275, 34);
            this.ConsistencyMatchingStrengthControl.TabIndex = 2;
            this.ConsistencyMatchingStrengthControl.Type = "ConsistencyMatchingStrengthControl";
            this.ConsistencyMatchingStrengthControl.Value = 50;
            this.ConsistencyMatchingStrengthControl.MatchingStrengthChanged += new BrataTo.Common.Analysis.MatchingStrengthControl.MatchingStrengthChangedHandler(this.matchingStrengthControl1_MatchingStrengthChanged);
            // 
            // pnlContent
            // 
            this.pnlContent.AutoSize = true;
            this.pnlContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlContent.Controls.Add(this.analysisInvalidControl);
            this.pnlContent.Controls.Add(this.analysisCancelledControl);
            this.pnlContent.Controls.Add(this.analysisErrorControl);
            this.pnlContent.Controls.Add(this.unitConsistencyControl);
            this.pnlContent.Controls.Add(this.termConsistencyControl);
            this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContent.Location = new System.Drawing.Point(0, 40);
            this.pnlContent.Margin = new System.Windows.Forms.Padding(0);
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Size = new System.Drawing.Size(727, 500);
            this.pnlContent.TabIndex = 1;
            // 
            // analysisInvalidControl
            // 
            this.analysisInvalidControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisInvalidControl.Location = new System.Drawing.Point(0, 0);
            this.analysisInvalidControl.Name = "analysisInvalidControl";
            this.analysisInvalidControl.Size = new System.Drawing.Size(727, 500);
            this.analysisInvalidControl.TabIndex = 5;
            // 
            // analysisCancelledControl
            // 
            this.analysisCancelledControl.AnalysisType = "Consistency";
            this.analysisCancelledControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.analysisCancelledControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisCancelledControl.Location = new System.Drawing.Point(0, 0);
            this.analysisCancelledControl.Name = "analysisCancelledControl";
            this.analysisCancelledControl.Size = new System.Drawing.Size(727, 500);
            this.analysisCancelledControl.TabIndex = 4;
            // 
            // analysisErrorControl
            // 
            this.analysisErrorControl.AnalysisType = "Consistency";
            this.analysisErrorControl.BackColor = System.Drawing.SystemColors.Control;
            this.analysisErrorControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.analysisErrorControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisErrorControl.Location = new System.Drawing.Point(0, 0);
            this.analysisErrorControl.Name = "analysisErrorControl";
            this.analysisErrorControl.Size = new System.Drawing.Size(727, 500);
            this.analysisErrorControl.TabIndex = 2;
            // 
            // unitConsistencyControl
            // 
            this.unitConsistencyControl.BackColor = System.Drawing.Color.White;
            this.unitConsistencyControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitConsistencyControl.Location = new System.Drawing.Point(0, 0);
            this.unitConsistencyControl.Margin = new System.Windows.Forms.Padding(0);
            this.unitConsistencyControl.Name = "unitConsistencyControl";
            this.unitConsistencyControl.Size = new System.Drawing.Size(727, 500);
            this.unitConsistencyControl.TabIndex = 0;
            this.unitConsistencyControl.VisibleChanged += new System.EventHandler(this.unitConsistencyControl_VisibleChanged);
            // 
            // termConsistencyControl
            // 
            this.termConsistencyControl.BackColor = System.Drawing.Color.White;
            this.termConsistencyControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.termConsistencyControl.Location = new System.Drawing.Point(0, 0);
            this.termConsistencyControl.Margin = new System.Windows.Forms.Padding(0);
            this.termConsistencyControl.Name = "termConsistencyControl";
            this.termConsistencyControl.SimilarityPercentageThreshold = 75;
            this.termConsistencyControl.Size = new System.Drawing.Size(727, 500);
            this.termConsistencyControl.State = BrataTo.Common.Analysis.TermAnalysis.TermConsistencyControl.StateType.Master;
            this.termConsistencyControl.TabIndex = 1;
            this.termConsistencyControl.VisibleChanged += new System.EventHandler(this.termConsistencyControl_VisibleChanged);
            // 
            // ConsistencyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tblMain);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ConsistencyControl";
            this.Size = new System.Drawing.Size(727, 540);
            this.Load += new System.EventHandler(this.ConsistencyControl_Load);
            this.tblMain.ResumeLayout(false);
            this.tblMain.PerformLayout();
            this.headerTableLayoutPanel.ResumeLayout(false);
            this.pnlContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblMain;
        private System.Windows.Forms.Button btnTerms;
        private System.Windows.Forms.Button btnUnits;
        private System.Windows.Forms.Panel pnlContent;
        public BrataTo.Common.Analysis.UnitAnalysis.UnitConsistencyControl unitConsistencyControl;
        public BrataTo.Common.Analysis.TermAnalysis.TermConsistencyControl termConsistencyControl;
        private BrataTo.Common.Analysis.MatchingStrengthControl ConsistencyMatchingStrengthControl;
        private System.Windows.Forms.TableLayoutPanel headerTableLayoutPanel;
        private BrataTo.Common.Analysis.AnalysisErrorControl analysisErrorControl;
        private BrataTo.Common.Analysis.AnalysisCancelledControl analysisCancelledControl;
        private BrataTo.Common.Analysis.AnalysisInvalidControl analysisInvalidControl;
        private System.Windows.Forms.Label lblConsistencyMessage;
    }
}
