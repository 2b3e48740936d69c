/*
 * Fixed-size dialog showing two picture-and-text rows about new features, an OK button and a check
 * box whose state is exposed as DoNotShow. The caller supplies the initial check box state, and
 * DoNotShow follows each change so it can be read after ShowDialog returns through
 * IWhatsNewWindow.
 */
using System.Drawing;
using System.Windows.Forms;
using BrataTo.Controls;

namespace BrataTo.Word.Main
{
  public sealed class WordWhatsNewWindow
  : QvsForm, Common.Main.IWhatsNewWindow
  {
    public bool DoNotShow { get; private set; }

    public WordWhatsNewWindow(bool initialDoNotShow)
    {
      InitializeComponent();
      // Setting Checked here may raise CheckedChanged, which writes the same value to DoNotShow.
      DoNotShow = chkbDoNotShow.Checked = initialDoNotShow;
    }

    private void ChkbDoNotShow_CheckedChanged(object sender, System.EventArgs e)
    {
      var checkBox = (CheckBox)sender;
      DoNotShow = checkBox.Checked;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a six-row, two-column table in which the logo, tagline, button and check box span
    /// both columns and each change row pairs an image with its text; btnOk returns DialogResult.OK
    /// and is the AcceptButton, so Enter closes the dialog.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WordWhatsNewWindow));
      this.tblMainLayout = new System.Windows.Forms.TableLayoutPanel();
      this.imgLogo = new System.Windows.Forms.PictureBox();
      this.lblTagLine = new System.Windows.Forms.Label();
      this.imgChangeA = new System.Windows.Forms.PictureBox();
      this.lblChangeA = new System.Windows.Forms.Label();
      this.imgChangeB = new System.Windows.Forms.PictureBox();
      this.lblChangeB = new System.Windows.Forms.Label();
      this.btnOk = new BrataTo.Controls.QVSFooterButton();
      this.chkbDoNotShow = new System.Windows.Forms.CheckBox();
      this.tblMainLayout.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgChangeA)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgChangeB)).BeginInit();
      this.SuspendLayout();
      // 
      // tblMainLayout
      // 
      this.tblMainLayout.AutoSize = true;
      this.tblMainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tblMainLayout.ColumnCount = 2;
      this.tblMainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tblMainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tblMainLayout.Controls.Add(this.imgLogo, 0, 0);
      this.tblMainLayout.Controls.Add(this.lblTagLine, 0, 1);
      this.tblMainLayout.Controls.Add(this.imgChangeA, 0, 2);
      this.tblMainLayout.Controls.Add(this.lblChangeA, 1, 2);
      this.tblMainLayout.Controls.Add(this.imgChangeB, 0, 3);
      this.tblMainLayout.Controls.Add(this.lblChangeB, 1, 3);
      this.tblMainLayout.Controls.Add(this.btnOk, 0, 4);
      this.tblMainLayout.Controls.Add(this.chkbDoNotShow, 0, 5);
      this.tblMainLayout.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
      this.tblMainLayout.Location = new System.Drawing.Point(0, 0);
      this.tblMainLayout.MaximumSize = new System.Drawing.Size(660, 0);
      this.tblMainLayout.MinimumSize = new System.Drawing.Size(660, 0);
      this.tblMainLayout.Name = "tblMainLayout";
      this.tblMainLayout.Padding = new System.Windows.Forms.Padding(42, 16, 42, 16);
      this.tblMainLayout.RowCount = 6;
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tblMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tblMainLayout.Size = new System.Drawing.Size(660, 386);
      this.tblMainLayout.TabIndex = 0;
      // 
      // imgLogo
      // 
      this.imgLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.tblMainLayout.SetColumnSpan(this.imgLogo, 2);
      this.imgLogo.Image = ((System.Drawing.Image)(resources.GetObject("imgLogo.Image")));
      this.imgLogo.Location = new System.Drawing.Point(155, 19);
      this.imgLogo.MaximumSize = new System.Drawing.Size(350, 0);
      this.imgLogo.Name = "imgLogo";
      this.imgLogo.Size = new System.Drawing.Size(350, 0);
      this.imgLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.imgLogo.TabIndex = 7;
      this.imgLogo.TabStop = false;
      // 
      // lblTagLine
      // 
      this.lblTagLine.AutoSize = true;
      this.tblMainLayout.SetColumnSpan(this.lblTagLine, 2);
      this.lblTagLine.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lblTagLine.Font = new System.Drawing.Font("Arial", 14.25F);
      this.lblTagLine.Location = new System.Drawing.Point(45, 22);
      this.lblTagLine.Name = "lblTagLine";
      this.lblTagLine.Padding = new System.Windows.Forms.Padding(14);
      this.lblTagLine.Size = new System.Drawing.Size(570, 50);
      this.lblTagLine.TabIndex = 0;
      this.lblTagLine.Text = "Welcome! We have lots that\'s new in this version...";
      this.lblTagLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // imgChangeA
      // 
      this.imgChangeA.Dock = System.Windows.Forms.DockStyle.Fill;
      this.imgChangeA.Image = BrataTo.Word.Properties.Resources.Tutorial_MarkContext;
      this.imgChangeA.Location = new System.Drawing.Point(45, 75);
      this.imgChangeA.MaximumSize = new System.Drawing.Size(150, 0);
      this.imgChangeA.Name = "imgChangeA";
      this.imgChangeA.Size = new System.Drawing.Size(150, 79);
      this.imgChangeA.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.imgChangeA.TabIndex = 8;
      this.imgChangeA.TabStop = false;
      // 
      // lblChangeA
      // 
      this.lblChangeA.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lblChangeA.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
      this.lblChangeA.Location = new System.Drawing.Point(208, 72);
      this.lblChangeA.Margin = new System.Windows.Forms.Padding(10, 0, 3, 0);
      this.lblChangeA.Name = "lblChangeA";
      this.lblChangeA.Size = new System.Drawing.Size(407, 85);
      this.lblChangeA.TabIndex = 1;
      this.lblChangeA.Text = resources.GetString("lblChangeA.Text");
      this.lblChangeA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // imgChangeB
      // 
      this.imgChangeB.Dock = System.Windows.Forms.DockStyle.Fill;
      this.imgChangeB.Image = BrataTo.Word.Properties.Resources.WhatNew_Table;
      this.imgChangeB.Location = new System.Drawing.Point(45, 160);
      this.imgChangeB.MaximumSize = new System.Drawing.Size(150, 0);
      this.imgChangeB.Name = "imgChangeB";
      this.imgChangeB.Size = new System.Drawing.Size(150, 110);
      this.imgChangeB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.imgChangeB.TabIndex = 9;
      this.imgChangeB.TabStop = false;
      // 
      // lblChangeB
      // 
      this.lblChangeB.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lblChangeB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
      this.lblChangeB.Location = new System.Drawing.Point(208, 157);
      this.lblChangeB.Margin = new System.Windows.Forms.Padding(10, 0, 3, 0);
      this.lblChangeB.Name = "lblChangeB";
      this.lblChangeB.Size = new System.Drawing.Size(407, 116);
      this.lblChangeB.TabIndex = 2;
      this.lblChangeB.Text = resources.GetString("lblChangeB.Text");
      this.lblChangeB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // btnOk
      // 
      this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.btnOk.AutoSize = true;
      this.btnOk.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.btnOk.BackColor = System.Drawing.Color.FromArgb(50, 97, 165);
      this.tblMainLayout.SetColumnSpan(this.btnOk, 2);
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btnOk.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnOk.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.btnOk.Location = new System.Drawing.Point(292, 318);
      this.btnOk.Margin = new System.Windows.Forms.Padding(3, 45, 3, 3);
      this.btnOk.MaximumSize = new System.Drawing.Size(0, 26);
      this.btnOk.MinimumSize = new System.Drawing.Size(75, 0);
      this.btnOk.Name = "btnOk";
      this.btnOk.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      this.btnOk.Size = new System.Drawing.Size(75, 26);
      this.btnOk.TabIndex = 4;
      this.btnOk.Text = "Ok";
      this.btnOk.UseVisualStyleBackColor = false;
      // 
      // chkbDoNotShow
      // 
      this.chkbDoNotShow.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.chkbDoNotShow.AutoSize = true;
      this.tblMainLayout.SetColumnSpan(this.chkbDoNotShow, 2);
      this.chkbDoNotShow.Location = new System.Drawing.Point(242, 350);
      this.chkbDoNotShow.Name = "chkbDoNotShow";
      this.chkbDoNotShow.Size = new System.Drawing.Size(175, 17);
      this.chkbDoNotShow.TabIndex = 5;
      this.chkbDoNotShow.Text = "Don\'t show this message again.";
      this.chkbDoNotShow.UseVisualStyleBackColor = true;
      this.chkbDoNotShow.CheckedChanged += new System.EventHandler(this.ChkbDoNotShow_CheckedChanged);
      // 
      // WordWhatsNewWindow
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(766, 705);
      this.Controls.Add(this.tblMainLayout);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WordWhatsNewWindow";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "BrataTo";
      this.tblMainLayout.ResumeLayout(false);
      this.tblMainLayout.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgChangeA)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgChangeB)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    // Call to IWhatsNewWindow.ShowDialog(owner), explicitly defining the window parameter type.
    DialogResult Common.Main.IWhatsNewWindow.ShowDialog(IWin32Window window) => ShowDialog(window);

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tblMainLayout;
    private System.Windows.Forms.Label lblTagLine;
    private System.Windows.Forms.Label lblChangeA;
    private System.Windows.Forms.Label lblChangeB;
    private QVSFooterButton btnOk;
    private CheckBox chkbDoNotShow;
    private PictureBox imgLogo;
    private PictureBox imgChangeA;
    private PictureBox imgChangeB;
  }
}
