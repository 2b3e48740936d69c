/*
 * Writes a template's text into the top-left cell of the window's selection, then marks that cell
 * and highlights the template's words. A COMException during the write ends the call before any
 * marking. Otherwise, if the cell is outside the sheet's ID column, the cell's existing binding is
 * reused or a new one is created. The template word spans are then highlighted under that
 * binding's ID.
 */
using BrataTo.Common.Templates;
using BrataTo.Excel.Main;
using System;
using System.Windows.Forms;
using BrataTo.Controls;
using BrataTo.Excel.RequirementMarking;
using System.Linq;
using BrataTo.Analysis;
using System.Drawing;

namespace BrataTo.Excel.NamedRanges
{
    internal sealed class ExcelTemplateService : ITemplateService
    {
        private readonly Microsoft.Office.Interop.Excel.Window _window;
        private readonly NameBindingManager _bindingManager;
        private readonly ExcelHighlightingService _highlighting;

        public ExcelTemplateService(Microsoft.Office.Interop.Excel.Window window, NameBindingManager bindingManager, ExcelHighlightingService highlighting)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            _highlighting = highlighting ?? throw new ArgumentNullException(nameof(highlighting));
        }

        public void AddTemplate(Template template)
        {
            if (template is null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            // Only the first cell of a multi-cell selection receives the text.
            Microsoft.Office.Interop.Excel.Range activeCell = _window.RangeSelection.Cells[1];
            try
            {
                activeCell.Value2 = template.FullText;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // This HRESULT is treated as the cell being in edit mode. Any other COMException
                // is caught without a message. Either way nothing is marked or highlighted.
                if (ex.HResult == unchecked((int)0x800A03EC))
                {
                    QvsMessageDialog.ShowInfoDialog(
                        "Please exit cell edit mode before adding a template.",
                        "BrataTo",
                        QvsMessageDialog.Buttons.OK,
                        null
                    );
                }
                return;
            }

            // Cells in the ID column are never marked or highlighted, matching the
            // IDColumnConflict rule that requirements cannot sit there.
            if (!RangeUtilities.IntersectsWith(_bindingManager.GetIdColumnRange(activeCell.Worksheet), activeCell))
            {
                // An existing binding covering the cell takes priority over creating a new mark.
                // If MarkRequirements returns nothing, parentReq is null and no highlighting
                // happens.
                NameBinding parentReq = _bindingManager.GetBindingsInRange(activeCell).FirstOrDefault()
                    ?? _bindingManager.MarkRequirements(new[] { activeCell }).FirstOrDefault();

                if (parentReq != null)
                {
                    // Each span runs from the word's start to start plus length. For example, a
                    // word of length 5 at location 4 gives Span(4, 9).
                    Span[] phrases = template.TemplateWords
                    .Select(x => new Span(x.Location, x.Text.Length + x.Location)) // we skip text-based highlighting because we need to account for formatters
                    .ToArray();
                    _highlighting.HighlightTemplatePhrases(parentReq.Id, phrases, Color.FromArgb(3301797));
                }
            }
        }
    }
}
