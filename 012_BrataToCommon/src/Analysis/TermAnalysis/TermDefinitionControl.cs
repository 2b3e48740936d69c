/*
 * An editor for one term's definition that shows a light-gray placeholder naming the selected term
 * while no definition is present. The placeholder is recognised by comparing the box text with a
 * freshly generated one, so _selectedTerm must be set before the placeholder is regenerated. Focus
 * handlers clear and restore the placeholder, and text changes mark unsaved edits and enable Save.
 * Saving raises OnTermDefinitionSave with the term and text.
 */
using BrataTo.Common.Events;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public class TermDefinitionControl : UserControl
    {
        public bool IsDefinitionModified { get; set; }
        public event EventHandler<TermDefinitionEventArgs> OnTermDefinitionSave;
        public string _selectedTerm { get; private set; } = string.Empty;

        private readonly string _placeholder = "Enter definition";
        private readonly string _placeholderContinued = " for \"{0}\"";

        public TermDefinitionControl()
        {
            InitializeComponent();
            definitionRichTextBox.Text = GeneratePlaceholder();
            definitionRichTextBox.ForeColor = Color.LightGray;
            // Assigning Text above fires TextChanged, which enables Save, so Save is disabled
            // again afterwards.
            btnSave.Enabled = false;

            TurnOnEventListening();
        }

        private void TurnOffEventListening()
        {
            definitionRichTextBox.GotFocus -= TextBoxGotFocus!;
            definitionRichTextBox.LostFocus -= TextBoxLostFocus!;
        }

        /// <summary>
        /// Removing the handlers first keeps a repeated call from attaching them twice.
        /// </summary>
        private void TurnOnEventListening()
        {
            TurnOffEventListening();
            definitionRichTextBox.GotFocus += TextBoxGotFocus!;
            definitionRichTextBox.LostFocus += TextBoxLostFocus!;
        }

        /// <summary>
        /// E.g. term "latency" gives Enter definition for "latency"; with no term only the prefix
        /// is returned.
        /// </summary>
        private string GeneratePlaceholder()
        {
            if (!string.IsNullOrEmpty(_selectedTerm))
            {
                return _placeholder + string.Format(_placeholderContinued, _selectedTerm);
            }
            return _placeholder;
        }

        public static string _termWithUnsavedDefinition { get; set; } = string.Empty;

        public void ResetTermDefinitionTextBox(string term)
        {
            _selectedTerm = term;
            definitionRichTextBox.Text = GeneratePlaceholder();
            definitionRichTextBox.ForeColor = Color.LightGray;
        }

        private void TextBoxGotFocus(object sender, EventArgs e)
        {
            string dynamicPlaceholder = GeneratePlaceholder();
            // Only text equal to the current placeholder is cleared, so a real definition stays
            // when the box gains focus.
            if (definitionRichTextBox.Text.Equals(dynamicPlaceholder))
            {
                definitionRichTextBox.Text = string.Empty;
                definitionRichTextBox.ForeColor = Color.Black;
            }
        }

        private void TextBoxLostFocus(object sender, EventArgs e)
        {
            // An emptied box gets the placeholder back. Save is disabled after the Text assignment
            // has re-enabled it.
            if (string.IsNullOrEmpty(definitionRichTextBox.Text))
            {
                definitionRichTextBox.Text = GeneratePlaceholder();
                definitionRichTextBox.ForeColor = Color.LightGray;
                btnSave.Enabled = false;
            }
        }

        private void ChangeDefinitionModifiedOnRemoveGlossary(object sender, EventArgs e)
        {
            IsDefinitionModified = false;
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            // Clearing the placeholder on focus leaves the box empty and is not an edit.
            if (definitionRichTextBox.Focused && definitionRichTextBox.TextLength > 0)
            {
                IsDefinitionModified = true;
            }
            // Runs on every text change, programmatic ones included, which is why code that writes
            // the placeholder disables Save afterwards.
            btnSave.Enabled = true;
        }

        internal void btnSave_Click(object sender, EventArgs e)
        {
            string dynamicPlaceholder = GeneratePlaceholder();
            // Text equal to the placeholder is never saved. An empty box differs from the
            // placeholder and is passed on.
            if (!definitionRichTextBox.Text.Equals(dynamicPlaceholder))
            {
                IsDefinitionModified = false;
                OnTermDefinitionSave?.Invoke(this, new TermDefinitionEventArgs(_selectedTerm, definitionRichTextBox.Text));
                btnSave.Enabled = false;
            }
        }

        public void DisplayDefinition(string term, string definition)
        {
            _selectedTerm = term;
            // A stored definition replaces whatever is in the box and is shown in black.
            if (!string.IsNullOrEmpty(definition))
            {
                definitionRichTextBox.Text = definition;
                definitionRichTextBox.ForeColor = Color.Black;
                btnSave.Enabled = false;
            }
            else
            {
                // With no stored definition, text the user has edited but not saved is left in
                // place; otherwise the placeholder for the new term is shown.
                if (!IsDefinitionModified)
                {
                    definitionRichTextBox.Text = GeneratePlaceholder();
                    definitionRichTextBox.ForeColor = Color.LightGray;
                    btnSave.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the focus handlers before base disposal. components may be unset, which
                // the null-conditional call allows for.
                TurnOffEventListening();
                components?.Dispose();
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
            tblContent = new TableLayoutPanel();
            tblTextBox = new TableLayoutPanel();
            definitionRichTextBox = new RichTextBox();
            tblFooter = new TableLayoutPanel();
            btnSave = new BrataTo.Controls.QVSFooterButton();
            tblContent.SuspendLayout();
            tblTextBox.SuspendLayout();
            tblFooter.SuspendLayout();
            SuspendLayout();
            // 
            // tblContent
            // 
            tblContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tblContent.AutoSize = true;
            tblContent.BackColor = Color.FromArgb(240, 240, 240);
            tblContent.ColumnCount = 1;
            tblContent.ColumnStyles.Add(new ColumnStyle());
            tblContent.Controls.Add(tblTextBox, 0, 0);
            tblContent.Controls.Add(tblFooter, 0, 1);
            tblContent.Location = new Point(3, 3);
            tblContent.Name = "tblContent";
            tblContent.RowCount = 2;
            tblContent.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tblContent.Size = new Size(169, 94);
            tblContent.TabIndex = 0;
            // 
            // tblTextBox
            // 
            tblTextBox.AutoSize = true;
            tblTextBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tblTextBox.ColumnCount = 1;
            tblTextBox.ColumnStyles.Add(new ColumnStyle());
            tblTextBox.Controls.Add(definitionRichTextBox, 0, 0);
            tblTextBox.Dock = DockStyle.Fill;
            tblTextBox.Location = new Point(3, 3);
            tblTextBox.Name = "tblTextBox";
            tblTextBox.RowCount = 1;
            tblTextBox.RowStyles.Add(new RowStyle());
            tblTextBox.Size = new Size(163, 54);
            tblTextBox.TabIndex = 0;
            // 
            // definitionRichTextBox
            // 
            definitionRichTextBox.Dock = DockStyle.Fill;
            definitionRichTextBox.Font = new Font("Calibri", 11F);
            definitionRichTextBox.Location = new Point(3, 3);
            definitionRichTextBox.Margin = new Padding(3, 3, 10, 3);
            definitionRichTextBox.MaxLength = 32000;
            definitionRichTextBox.Name = "definitionRichTextBox";
            definitionRichTextBox.Size = new Size(150, 48);
            definitionRichTextBox.TabIndex = 0;
            definitionRichTextBox.Text = "";
            definitionRichTextBox.TextChanged += TextBoxTextChanged;
            // 
            // tblFooter
            // 
            tblFooter.AutoSize = true;
            tblFooter.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tblFooter.ColumnCount = 1;
            tblFooter.ColumnStyles.Add(new ColumnStyle());
            tblFooter.Controls.Add(btnSave, 0, 0);
            tblFooter.Dock = DockStyle.Fill;
            tblFooter.Location = new Point(3, 63);
            tblFooter.Name = "tblFooter";
            tblFooter.RowCount = 1;
            tblFooter.RowStyles.Add(new RowStyle());
            tblFooter.Size = new Size(163, 28);
            tblFooter.TabIndex = 1;
            // 
            // btnSave
            // 
            btnSave.AutoSize = true;
            btnSave.BackColor = Color.FromArgb(50, 97, 165);
            btnSave.DialogResult = DialogResult.OK;
            btnSave.Dock = DockStyle.Right;
            btnSave.FlatStyle = FlatStyle.Flat;
            btnSave.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnSave.ForeColor = Color.White;
            btnSave.Location = new Point(33, 3);
            btnSave.Margin = new Padding(3, 3, 10, 3);
            btnSave.MaximumSize = new Size(120, 26);
            btnSave.MinimumSize = new Size(120, 26);
            btnSave.Name = "btnSave";
            btnSave.Padding = new Padding(10, 0, 10, 0);
            btnSave.Size = new Size(120, 26);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save Definition";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += btnSave_Click;
            // 
            // TermDefinitionControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tblContent);
            Name = "TermDefinitionControl";
            Size = new Size(175, 100);
            tblContent.ResumeLayout(false);
            tblContent.PerformLayout();
            tblTextBox.ResumeLayout(false);
            tblFooter.ResumeLayout(false);
            tblFooter.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private IContainer components;
        private TableLayoutPanel tblContent;
        private TableLayoutPanel tblTextBox;
        private TableLayoutPanel tblFooter;
        private BrataTo.Controls.QVSFooterButton btnSave;
        private RichTextBox definitionRichTextBox;
    }
}
