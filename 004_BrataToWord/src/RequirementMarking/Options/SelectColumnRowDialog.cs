/*
 * Wraps SelectColumnRowWindow so the marking options can ask the user to pick an id column for a
 * text column, or an id row for a text row.
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using BrataTo.Controls;


namespace BrataTo.Word.RequirementMarking.Options
{
    public sealed class SelectColumnRowDialog
    {
        private readonly SelectColumnRowWindow _window;

        public SelectColumnRowDialog(Table table, Column textColumn, Row labelRow = null)
        {
            _window = new SelectColumnRowWindow(table, textColumn, labelRow);
        }

        public SelectColumnRowDialog(Table table, Row textRow, Column labelColumn = null)
        {
            _window = new SelectColumnRowWindow(table, textRow, labelColumn);
        }

        public Column ColResult => _window.ColResult;

        public Row RowResult => _window.RowResult;

        /// <summary>
        /// Centres the window on the owner before showing it. Callers treat true as an id chosen,
        /// false as no id, and null as cancelled.
        /// </summary>
        public bool? ShowModal(IWin32Window owner = null)
        {
            _window.CenterOnHost(owner);
            return _window.ShowDialog();
        }
    }
}
