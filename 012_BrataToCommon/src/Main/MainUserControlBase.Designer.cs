namespace BrataTo.Common.Main {
    partial class MainUserControlBase {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                consistencyControl.unitConsistencyControl.FilterSelectedOptionChanged -= UnitAnalysisFilter_Change;
                components?.Dispose();
                _snapshotBtnTooltip.Dispose();
                _analysisTelemetryBatcher?.EnqueueSentinel("document");
                _analysisTelemetryBatcher?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.pnlMarking = new System.Windows.Forms.TableLayoutPanel();
            this.pnlMarkingControl = new System.Windows.Forms.Panel();
            this.tblButtons = new System.Windows.Forms.TableLayoutPanel();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.btnAnalyzeRequirements = new BrataTo.Controls.QVSFooterButton();
            this.pnlAnalysis = new System.Windows.Forms.TableLayoutPanel();
            this.tabAnalysis = new System.Windows.Forms.TabControl();
            this.qualityAnalysisPage = new System.Windows.Forms.TabPage();
            this.qualityAnalysisResultControl = new BrataTo.Common.Analysis.QualityAnalysis.QualityAnalysisResultViewHost();
            this.consistencyPage = new System.Windows.Forms.TabPage();
            this.consistencyControl = new BrataTo.Common.Analysis.ConsistencyControl();
            this.similarityPage = new System.Windows.Forms.TabPage();
            this.requirementSimilarityControl = new BrataTo.Common.Analysis.SimilarityAnalysis.RequirementSimilarityControl();
            this.footerButtonPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btnAnalyzeResultsBack = new BrataTo.Controls.QVSFooterButton();
            this.lblAnalysisCount = new System.Windows.Forms.Label();
            this.btnReport = new BrataTo.Controls.QVSFooterButton();
            this.btnReanalyzeAll = new BrataTo.Controls.QVSFooterButton();
            this.btnCreateSnapshot = new BrataTo.Controls.QVSFooterButton();
            this.snapshotHelpIcon = new System.Windows.Forms.PictureBox();
            this.tblMainUserControlBase = new System.Windows.Forms.TableLayoutPanel();
            this.pnlOfflineControl = new System.Windows.Forms.Panel();
            this._offlineControl = new BrataTo.Common.Controls.OfflineControl();
            this.pnlMainUserControlScreen = new System.Windows.Forms.Panel();
            this.startUpControl = new BrataTo.Common.Controls.StartUpControl();
            this.offlineHover = new BrataTo.Common.Controls.OfflineHoverControl();
            this.pnlMarking.SuspendLayout();
            this.tblButtons.SuspendLayout();
            this.pnlAnalysis.SuspendLayout();
            this.tabAnalysis.SuspendLayout();
            this.qualityAnalysisPage.SuspendLayout();
            this.consistencyPage.SuspendLayout();
            this.similarityPage.SuspendLayout();
            this.footerButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotHelpIcon)).BeginInit();
            this.tblMainUserControlBase.SuspendLayout();
            this.pnlOfflineControl.SuspendLayout();
            this.pnlMainUserControlScreen.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMarking
            // 
            this.pnlMarking.ColumnCount = 1;
            this.pnlMarking.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMarking.Controls.Add(this.pnlMarkingControl, 0, 0);
            this.pnlMarking.Controls.Add(this.tblButtons, 0, 1);
            this.pnlMarking.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarking.Location = new System.Drawing.Point(0, 100);
            this.pnlMarking.Margin = new System.Windows.Forms.Padding(0);
            this.pnlMarking.Name = "pnlMarking";
            this.pnlMarking.RowCount = 2;
            this.pnlMarking.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMarking.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMarking.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlMarking.Size = new System.Drawing.Size(710, 534);
            this.pnlMarking.TabIndex = 6;
            this.pnlMarking.Visible = false;
            // 
            // pnlMarkingControl
            // 
            this.pnlMarkingControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarkingControl.Location = new System.Drawing.Point(3, 3);
            this.pnlMarkingControl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.pnlMarkingControl.Name = "pnlMarkingControl";
            this.pnlMarkingControl.Size = new System.Drawing.Size(704, 492);
            this.pnlMarkingControl.TabIndex = 7;
            // 
            // tblButtons
            // 
            this.tblButtons.AutoSize = true;
            this.tblButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblButtons.ColumnCount = 3;
            this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblButtons.Controls.Add(this.lblCopyright, 0, 0);
            this.tblButtons.Controls.Add(this.btnAnalyzeRequirements, 2, 0);
            this.tblButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tblButtons.Location = new System.Drawing.Point(3, 498);
            this.tblButtons.Name = "tblButtons";
            this.tblButtons.RowCount = 1;
            this.tblButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblButtons.Size = new System.Drawing.Size(704, 33);
            this.tblButtons.TabIndex = 6;
            // 
            // lblCopyright
            // 
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblCopyright.Location = new System.Drawing.Point(3, 3);
            this.lblCopyright.Margin = new System.Windows.Forms.Padding(3);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(97, 27);
            this.lblCopyright.TabIndex = 6;
            this.lblCopyright.Text = "℗ 2023 SELDENO Corp";
            this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnAnalyzeRequirements
            // 
            this.btnAnalyzeRequirements.AutoSize = true;
            this.btnAnalyzeRequirements.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnAnalyzeRequirements.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAnalyzeRequirements.Location = new System.Drawing.Point(519, 3);
            this.btnAnalyzeRequirements.Name = "btnAnalyzeRequirements";
            this.btnAnalyzeRequirements.Size = new System.Drawing.Size(182, 27);
            this.btnAnalyzeRequirements.TabIndex = 3;
            this.btnAnalyzeRequirements.Text = "Analyze {0} Requirements";
            this.btnAnalyzeRequirements.UseVisualStyleBackColor = false;
            this.btnAnalyzeRequirements.Click += new System.EventHandler(this.btnAnalyzeRequirements_Click);
            // 
            // pnlAnalysis
            // 
            this.pnlAnalysis.ColumnCount = 1;
            this.pnlAnalysis.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlAnalysis.Controls.Add(this.tabAnalysis, 0, 0);
            this.pnlAnalysis.Controls.Add(this.footerButtonPanel, 0, 1);
            this.pnlAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAnalysis.Location = new System.Drawing.Point(0, 100);
            this.pnlAnalysis.Margin = new System.Windows.Forms.Padding(0);
            this.pnlAnalysis.Name = "pnlAnalysis";
            this.pnlAnalysis.RowCount = 2;
            this.pnlAnalysis.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlAnalysis.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.pnlAnalysis.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlAnalysis.Size = new System.Drawing.Size(710, 534);
            this.pnlAnalysis.TabIndex = 5;
            // 
            // tabAnalysis
            // 
            this.tabAnalysis.Controls.Add(this.qualityAnalysisPage);
            this.tabAnalysis.Controls.Add(this.consistencyPage);
            this.tabAnalysis.Controls.Add(this.similarityPage);
            this.tabAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabAnalysis.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabAnalysis.Location = new System.Drawing.Point(0, 0);
            this.tabAnalysis.Margin = new System.Windows.Forms.Padding(0);
            this.tabAnalysis.Name = "tabAnalysis";
            this.tabAnalysis.Padding = new System.Drawing.Point(50, 6);
            this.tabAnalysis.SelectedIndex = 0;
            this.tabAnalysis.ShowToolTips = true;
            this.tabAnalysis.Size = new System.Drawing.Size(710, 472);
            this.tabAnalysis.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabAnalysis.TabIndex = 0;
            this.tabAnalysis.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabAnalysis_DrawItem);
            // 
            // qualityAnalysisPage
            // 
            this.qualityAnalysisPage.Controls.Add(this.qualityAnalysisResultControl);
            this.qualityAnalysisPage.ForeColor = System.Drawing.Color.White;
            this.qualityAnalysisPage.Location = new System.Drawing.Point(4, 28);
            this.qualityAnalysisPage.Margin = new System.Windows.Forms.Padding(0);
            this.qualityAnalysisPage.Name = "qualityAnalysisPage";
            this.qualityAnalysisPage.Size = new System.Drawing.Size(702, 440);
            this.qualityAnalysisPage.TabIndex = 0;
            this.qualityAnalysisPage.Text = "Quality Analysis";
            // 
            // qualityAnalysisResultControl
            // 
            this.qualityAnalysisResultControl.AutoSize = true;
            this.qualityAnalysisResultControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.qualityAnalysisResultControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qualityAnalysisResultControl.Location = new System.Drawing.Point(0, 0);
            this.qualityAnalysisResultControl.Margin = new System.Windows.Forms.Padding(0);
            this.qualityAnalysisResultControl.Name = "qualityAnalysisResultControl";
            this.qualityAnalysisResultControl.Size = new System.Drawing.Size(702, 440);
            this.qualityAnalysisResultControl.TabIndex = 0;
            // 
            // consistencyPage
            // 
            this.consistencyPage.Controls.Add(this.consistencyControl);
            this.consistencyPage.ForeColor = System.Drawing.Color.White;
            this.consistencyPage.Location = new System.Drawing.Point(4, 28);
            this.consistencyPage.Margin = new System.Windows.Forms.Padding(0);
            this.consistencyPage.Name = "consistencyPage";
            this.consistencyPage.Size = new System.Drawing.Size(702, 440);
            this.consistencyPage.TabIndex = 1;
            this.consistencyPage.Text = "Consistency";
            // 
            // consistencyControl
            // 
            this.consistencyControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.consistencyControl.Location = new System.Drawing.Point(0, 0);
            this.consistencyControl.Margin = new System.Windows.Forms.Padding(0);
            this.consistencyControl.Name = "consistencyControl";
            this.consistencyControl.Size = new System.Drawing.Size(702, 440);
            this.consistencyControl.TabIndex = 0;
            // 
            // similarityPage
            // 
            this.similarityPage.Controls.Add(this.requirementSimilarityControl);
            this.similarityPage.ForeColor = System.Drawing.Color.White;
            this.similarityPage.Location = new System.Drawing.Point(4, 28);
            this.similarityPage.Margin = new System.Windows.Forms.Padding(0);
            this.similarityPage.Name = "similarityPage";
            this.similarityPage.Size = new System.Drawing.Size(702, 440);
            this.similarityPage.TabIndex = 3;
            this.similarityPage.Text = "Similarity";
            // 
            // requirementSimilarityControl
            // 
            this.requirementSimilarityControl.BackColor = System.Drawing.Color.White;
            this.requirementSimilarityControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.requirementSimilarityControl.Location = new System.Drawing.Point(0, 0);
            this.requirementSimilarityControl.Margin = new System.Windows.Forms.Padding(0);
            this.requirementSimilarityControl.Name = "requirementSimilarityControl";
            this.requirementSimilarityControl.Size = new System.Drawing.Size(702, 440);
            this.requirementSimilarityControl.TabIndex = 0;
            // 
            // footerButtonPanel
            // 
            this.footerButtonPanel.AutoSize = true;
            this.footerButtonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.footerButtonPanel.ColumnCount = 7;
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.footerButtonPanel.Controls.Add(this.btnAnalyzeResultsBack, 0, 0);
            this.footerButtonPanel.Controls.Add(this.lblAnalysisCount, 2, 0);
            this.footerButtonPanel.Controls.Add(this.btnReport, 5, 0);
            this.footerButtonPanel.Controls.Add(this.btnReanalyzeAll, 6, 0);
            this.footerButtonPanel.Controls.Add(this.btnCreateSnapshot, 4, 0);
            this.footerButtonPanel.Controls.Add(this.snapshotHelpIcon, 3, 0);
            this.footerButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.footerButtonPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.footerButtonPanel.Location = new System.Drawing.Point(3, 475);
            this.footerButtonPanel.Name = "footerButtonPanel";
            this.footerButtonPanel.RowCount = 1;
            this.footerButtonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.footerButtonPanel.Size = new System.Drawing.Size(704, 56);
            this.footerButtonPanel.TabIndex = 9;
            // 
            // btnAnalyzeResultsBack
            // 
            this.btnAnalyzeResultsBack.AutoSize = true;
            this.btnAnalyzeResultsBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnAnalyzeResultsBack.FlatAppearance.BorderSize = 0;
            this.btnAnalyzeResultsBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAnalyzeResultsBack.Location = new System.Drawing.Point(3, 3);
            this.btnAnalyzeResultsBack.Name = "btnAnalyzeResultsBack";
            this.btnAnalyzeResultsBack.Size = new System.Drawing.Size(128, 50);
            this.btnAnalyzeResultsBack.TabIndex = 4;
            this.btnAnalyzeResultsBack.Text = "Back to Marking";
            this.btnAnalyzeResultsBack.UseVisualStyleBackColor = false;
            // 
            // lblAnalysisCount
            // 
            this.lblAnalysisCount.AutoSize = true;
            this.lblAnalysisCount.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblAnalysisCount.Location = new System.Drawing.Point(215, 0);
            this.lblAnalysisCount.Name = "lblAnalysisCount";
            this.lblAnalysisCount.Size = new System.Drawing.Size(79, 56);
            this.lblAnalysisCount.TabIndex = 8;
            this.lblAnalysisCount.Text = "Viewing {0} {1}";
            this.lblAnalysisCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnReport
            // 
            this.btnReport.AutoSize = true;
            this.btnReport.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnReport.FlatAppearance.BorderSize = 0;
            this.btnReport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReport.Location = new System.Drawing.Point(470, 3);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(132, 50);
            this.btnReport.TabIndex = 6;
            this.btnReport.Text = "Generate Report";
            this.btnReport.UseVisualStyleBackColor = false;
            // 
            // btnReanalyzeAll
            // 
            this.btnReanalyzeAll.AutoSize = true;
            this.btnReanalyzeAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnReanalyzeAll.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnReanalyzeAll.FlatAppearance.BorderSize = 0;
            this.btnReanalyzeAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReanalyzeAll.Location = new System.Drawing.Point(608, 3);
            this.btnReanalyzeAll.Name = "btnReanalyzeAll";
            this.btnReanalyzeAll.Size = new System.Drawing.Size(93, 50);
            this.btnReanalyzeAll.TabIndex = 7;
            this.btnReanalyzeAll.Text = "Reanalyze";
            this.btnReanalyzeAll.UseVisualStyleBackColor = false;
            // 
            // btnCreateSnapshot
            // 
            this.btnCreateSnapshot.AutoSize = true;
            this.btnCreateSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnCreateSnapshot.FlatAppearance.BorderSize = 0;
            this.btnCreateSnapshot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCreateSnapshot.Location = new System.Drawing.Point(336, 3);
            this.btnCreateSnapshot.Name = "btnCreateSnapshot";
            this.btnCreateSnapshot.Size = new System.Drawing.Size(128, 50);
            this.btnCreateSnapshot.TabIndex = 9;
            this.btnCreateSnapshot.Text = "Create Snapshot";
            this.btnCreateSnapshot.UseVisualStyleBackColor = true;
            // 
            // snapshotHelpIcon
            // 
            this.snapshotHelpIcon.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.snapshotHelpIcon.Image = global::BrataTo.Common.Properties.Resources.HelpIcon;
            this.snapshotHelpIcon.Location = new System.Drawing.Point(300, 13);
            this.snapshotHelpIcon.Name = "snapshotHelpIcon";
            this.snapshotHelpIcon.Size = new System.Drawing.Size(30, 30);
            this.snapshotHelpIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.snapshotHelpIcon.TabIndex = 10;
            this.snapshotHelpIcon.TabStop = false;
            // 
            // tblMainUserControlBase
            // 
            this.tblMainUserControlBase.ColumnCount = 1;
            this.tblMainUserControlBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMainUserControlBase.Controls.Add(this.pnlOfflineControl, 0, 0);
            this.tblMainUserControlBase.Controls.Add(this.pnlMainUserControlScreen, 0, 2);
            this.tblMainUserControlBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMainUserControlBase.Location = new System.Drawing.Point(0, 0);
            this.tblMainUserControlBase.Margin = new System.Windows.Forms.Padding(0);
            this.tblMainUserControlBase.Name = "tblMainUserControlBase";
            this.tblMainUserControlBase.RowCount = 3;
            this.tblMainUserControlBase.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMainUserControlBase.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMainUserControlBase.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMainUserControlBase.Size = new System.Drawing.Size(710, 659);
            this.tblMainUserControlBase.TabIndex = 0;
            // 
            // pnlOfflineControl
            // 
            this.pnlOfflineControl.AutoSize = true;
            this.pnlOfflineControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlOfflineControl.Controls.Add(this._offlineControl);
            this.pnlOfflineControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOfflineControl.Location = new System.Drawing.Point(0, 0);
            this.pnlOfflineControl.Margin = new System.Windows.Forms.Padding(0);
            this.pnlOfflineControl.Name = "pnlOfflineControl";
            this.pnlOfflineControl.Size = new System.Drawing.Size(710, 25);
            this.pnlOfflineControl.TabIndex = 1;
            // 
            // _offlineControl
            // 
            this._offlineControl.AutoSize = true;
            this._offlineControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._offlineControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(251)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this._offlineControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._offlineControl.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._offlineControl.ForeColor = System.Drawing.Color.Black;
            this._offlineControl.Location = new System.Drawing.Point(0, 0);
            this._offlineControl.Margin = new System.Windows.Forms.Padding(0);
            this._offlineControl.Name = "_offlineControl";
            this._offlineControl.Size = new System.Drawing.Size(710, 25);
            this._offlineControl.TabIndex = 0;
            // 
            // pnlMainUserControlScreen
            // 
            this.pnlMainUserControlScreen.Controls.Add(this.pnlAnalysis);
            this.pnlMainUserControlScreen.Controls.Add(this.pnlMarking);
            this.pnlMainUserControlScreen.Controls.Add(this.startUpControl);
            this.pnlMainUserControlScreen.Controls.Add(this.offlineHover);
            this.pnlMainUserControlScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMainUserControlScreen.Location = new System.Drawing.Point(0, 25);
            this.pnlMainUserControlScreen.Margin = new System.Windows.Forms.Padding(0);
            this.pnlMainUserControlScreen.Name = "pnlMainUserControlScreen";
            this.pnlMainUserControlScreen.Size = new System.Drawing.Size(710, 634);
            this.pnlMainUserControlScreen.TabIndex = 0;
            // 
            // startUpControl
            // 
            this.startUpControl.AutoSize = true;
            this.startUpControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.startUpControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.startUpControl.Location = new System.Drawing.Point(0, 100);
            this.startUpControl.Name = "startUpControl";
            this.startUpControl.Size = new System.Drawing.Size(710, 534);
            this.startUpControl.TabIndex = 7;
            // 
            // offlineHover
            // 
            this.offlineHover.AutoSize = true;
            this.offlineHover.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.offlineHover.Dock = System.Windows.Forms.DockStyle.Top;
            this.offlineHover.Location = new System.Drawing.Point(0, 0);
            this.offlineHover.Margin = new System.Windows.Forms.Padding(0);
            this.offlineHover.MinimumSize = new System.Drawing.Size(400, 100);
            this.offlineHover.Name = "offlineHover";
            this.offlineHover.Size = new System.Drawing.Size(710, 100);
            this.offlineHover.TabIndex = 8;
            this.offlineHover.Visible = false;
            // 
            // MainUserControlBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tblMainUserControlBase);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "MainUserControlBase";
            this.Size = new System.Drawing.Size(710, 659);
            this.pnlMarking.ResumeLayout(false);
            this.pnlMarking.PerformLayout();
            this.tblButtons.ResumeLayout(false);
            this.tblButtons.PerformLayout();
            this.pnlAnalysis.ResumeLayout(false);
            this.pnlAnalysis.PerformLayout();
            this.tabAnalysis.ResumeLayout(false);
            this.qualityAnalysisPage.ResumeLayout(false);
            this.qualityAnalysisPage.PerformLayout();
            this.consistencyPage.ResumeLayout(false);
            this.similarityPage.ResumeLayout(false);
            this.footerButtonPanel.ResumeLayout(false);
            this.footerButtonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotHelpIcon)).EndInit();
            this.tblMainUserControlBase.ResumeLayout(false);
            this.tblMainUserControlBase.PerformLayout();
            this.pnlOfflineControl.ResumeLayout(false);
            this.pnlOfflineControl.PerformLayout();
            this.pnlMainUserControlScreen.ResumeLayout(false);
            this.pnlMainUserControlScreen.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabPage qualityAnalysisPage;
        public BrataTo.Common.Analysis.QualityAnalysis.QualityAnalysisResultViewHost qualityAnalysisResultControl;
        public System.Windows.Forms.TabPage consistencyPage;
        public BrataTo.Common.Analysis.ConsistencyControl consistencyControl;
        public System.Windows.Forms.TabPage similarityPage;
        public BrataTo.Common.Analysis.SimilarityAnalysis.RequirementSimilarityControl requirementSimilarityControl;
        public BrataTo.Controls.QVSFooterButton btnReport;
        public BrataTo.Controls.QVSFooterButton btnReanalyzeAll;
        public BrataTo.Common.Controls.StartUpControl startUpControl;
        private System.Windows.Forms.Label lblCopyright;
        public System.Windows.Forms.Label lblAnalysisCount;
        public System.Windows.Forms.TableLayoutPanel pnlAnalysis;
        public System.Windows.Forms.TableLayoutPanel pnlMarking;
        public BrataTo.Controls.QVSFooterButton btnAnalyzeResultsBack;
        public System.Windows.Forms.TabControl tabAnalysis;
        private BrataTo.Controls.QVSFooterButton btnAnalyzeRequirements;
        private System.Windows.Forms.Panel pnlMarkingControl;
        private System.Windows.Forms.Panel pnlMainUserControlScreen;
        private System.Windows.Forms.Panel pnlOfflineControl;
        private BrataTo.Common.Controls.OfflineControl _offlineControl;
        private BrataTo.Common.Controls.OfflineHoverControl offlineHover;
        private System.Windows.Forms.TableLayoutPanel footerButtonPanel;
        private System.Windows.Forms.TableLayoutPanel tblButtons;
        private BrataTo.Controls.QVSFooterButton btnCreateSnapshot;
        private System.Windows.Forms.TableLayoutPanel tblMainUserControlBase;
        private System.Windows.Forms.PictureBox snapshotHelpIcon;
    }
}
