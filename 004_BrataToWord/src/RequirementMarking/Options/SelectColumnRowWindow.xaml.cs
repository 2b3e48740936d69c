/*
 * Dialog that lets the user pick one column or one row of a Word table. Each constructor fixes the
 * mode, builds wrapper items whose ToString gives the combo box text, and loads them. The Yes
 * handler copies the chosen wrapper's column or row into ColResult or RowResult and closes with
 * true, leaving the other result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Word.RequirementMarking.Options
{
    internal sealed partial class SelectColumnRowWindow
    {
        public Microsoft.Office.Interop.Word.Column ColResult { get; private set; }
        public Microsoft.Office.Interop.Word.Row RowResult { get; private set; }

        private readonly bool _rowMode; // false = column, true = row

        // For columns
        internal SelectColumnRowWindow(Microsoft.Office.Interop.Word.Table table,
                                       Microsoft.Office.Interop.Word.Column textColumn,
                                       Microsoft.Office.Interop.Word.Row labelRow = null)
        {
            _rowMode = false;
            InitializeComponent();
            lblField.Text = "Column Name:";
            LoadItems(BuildColumnWrappers(table, textColumn, labelRow));
        }

        // For rows
        internal SelectColumnRowWindow(Microsoft.Office.Interop.Word.Table table,
                                       Microsoft.Office.Interop.Word.Row textRow,
                                       Microsoft.Office.Interop.Word.Column labelColumn = null)
        {
            _rowMode = true;
            InitializeComponent();
            lblField.Text = "Row Name:";
            LoadItems(BuildRowWrappers(table, textRow, labelColumn));
        }

        /// <summary>
        /// The wrapper sequences are lazy, so the Word table is read here as items are added. The
        /// first item is preselected when there is any.
        /// </summary>
        private void LoadItems(IEnumerable<object> items)
        {
            foreach (var item in items)
                cmbColumnSelect.Items.Add(item);
            if (cmbColumnSelect.Items.Count > 0)
                cmbColumnSelect.SelectedIndex = 0;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            if (_rowMode)
                RowResult = ((RowWrapper)cmbColumnSelect.SelectedItem).Row;
            else
                ColResult = ((ColumnWrapper)cmbColumnSelect.SelectedItem).Column;

            // Setting DialogResult closes the window and makes ShowDialog return this value.
            DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private sealed class ColumnWrapper
        {
            private readonly string _display;

            public Microsoft.Office.Interop.Word.Column Column { get; }

            public ColumnWrapper(Microsoft.Office.Interop.Word.Column col,
                                 Microsoft.Office.Interop.Word.Row labelRow)
            {
                Column = col;
                if (labelRow == null)
                    _display = "Column " + col.Index;
                else
                {
                    // Word ends cell text with a paragraph mark and an end-of-cell mark, so
                    // replacing the bell character and trimming leaves the bare label. The text
                    // "Priority" plus those two marks becomes "Priority", while an empty cell
                    // trims to nothing and falls back to "Column 3" for column 3.
                    string cellText = labelRow.Cells[col.Index].Range.Text.Replace('\a', '\r').Trim();
                    _display = string.IsNullOrWhiteSpace(cellText) ? "Column " + col.Index : cellText;
                }
            }

            public override string ToString() => _display;
        }

        private sealed class RowWrapper
        {
            private readonly string _display;

            public Microsoft.Office.Interop.Word.Row Row { get; }

            public RowWrapper(Microsoft.Office.Interop.Word.Row row,
                              Microsoft.Office.Interop.Word.Column labelColumn)
            {
                Row = row;
                if (labelColumn == null)
                    _display = "Row " + row.Index;
                else
                {
                    // Same cleanup as for columns, taking the label column's cell at this row's
                    // index.
                    string cellText = labelColumn.Cells[row.Index].Range.Text.Replace('\a', '\r').Trim();
                    _display = string.IsNullOrWhiteSpace(cellText) ? "Row " + row.Index : cellText;
                }
            }

            public override string ToString() => _display;
        }

        private static IEnumerable<object> BuildColumnWrappers(
            Microsoft.Office.Interop.Word.Table table,
            Microsoft.Office.Interop.Word.Column textColumn,
            Microsoft.Office.Interop.Word.Row labelRow)
        {
            // Without a label row, every column is offered and named by its index. With one, the
            // column holding the text is skipped and each remaining column is named by its cell in
            // the label row: label cells Id, Text, Owner with text in column 2 give Id and Owner.
            if (labelRow == null)
                return table.Columns.Cast<Microsoft.Office.Interop.Word.Column>()
                    .Select(col => (object)new ColumnWrapper(col, null));

            return labelRow.Cells.Cast<Microsoft.Office.Interop.Word.Cell>()
                .Where(c => c.Column.Index != textColumn.Index)
                .Select(cell => (object)new ColumnWrapper(cell.Column, labelRow));
        }

        private static IEnumerable<object> BuildRowWrappers(
            Microsoft.Office.Interop.Word.Table table,
            Microsoft.Office.Interop.Word.Row textRow,
            Microsoft.Office.Interop.Word.Column labelColumn)
        {
            // Mirror of the column case: either all rows by index, or every row but the text row,
            // named from the label column.
            if (labelColumn == null)
                return table.Rows.Cast<Microsoft.Office.Interop.Word.Row>()
                    .Select(row => (object)new RowWrapper(row, null));

            return labelColumn.Cells.Cast<Microsoft.Office.Interop.Word.Cell>()
                .Where(c => c.Row.Index != textRow.Index)
                .Select(cell => (object)new RowWrapper(cell.Row, labelColumn));
        }
    }
}
