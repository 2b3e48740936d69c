/*
 * Builds a read-only, selectable AdvTree row for a requirement bound to an Excel named range, with
 * three horizontal cells holding the worksheet name, the display ID and the requirement text.
 * Every row shares one static style. The node subscribes to the requirement's PropertyChanged so
 * the ID and text cells follow later edits, and it unsubscribes when the node is disposed.
 */
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using BrataTo.Excel.NamedRanges;
using System;
using System.Drawing;
using DnBElementStyle = DevComponents.DotNetBar.ElementStyle;

namespace BrataTo.Excel.RequirementMarking
{
    static class MarkedRequirementNode
    {
        /// <summary>
        /// Shared by every node this class creates, so changing any property here restyles all rows
        /// at once.
        /// </summary>
        private static readonly DnBElementStyle excelRequirementStyle = new DnBElementStyle()
        {
            CornerType = DevComponents.DotNetBar.eCornerType.Square,
            Font = new Font("Segoe UI", 9F),
            Name = "requirementTypeStyle",
            TextColor = ColorTranslator.FromHtml("#000000"),
            PaddingBottom = 2,
            PaddingTop = 2,
            TextAlignment = eStyleTextAlignment.Near
        };

        public static Node CreateNode(NameBinding reqBinding)
        {
            // A null binding throws before any node or event subscription exists.
            if (reqBinding == null)
                throw new ArgumentNullException(nameof(reqBinding));

            var result = new Node()
            {
                FullRowBackground = true,
                DragDropEnabled = false,
                Editable = false,
                NodesIndent = 0,
                Selectable = true,
                Style = excelRequirementStyle,
                CellLayout = DevComponents.AdvTree.eCellLayout.Horizontal,
                Name = reqBinding.Id

            };
            // Empties the cell collection so the three cells added below sit in the order sheet,
            // ID, requirement.
            result.Cells.Clear();

            // SHEET ###############################################################
            string worksheetName = reqBinding.NamedRange.RefersToRange?.Worksheet?.Name
                                   ?? "";
            // The sheet name falls back to an empty string when the named range has no range or
            // worksheet. The binding is stored in this cell's Tag so code holding the row can get
            // back to it.
            result.Cells.Add(new Cell(worksheetName) { Tag = reqBinding, Tooltip = $"Sheet {worksheetName}" });

            // ID ##################################################################
            string initialId = reqBinding.Requirement.DisplayId;
            // A null DisplayId is shown as an empty cell.
            var idCell = new Cell(((initialId != null) ? Convert.ToString(initialId) : string.Empty))
            {
                Selectable = true
            };
            result.Cells.Add(idCell);

            // REQUIREMENT ###########################################################
            string initialContent = BrataTo.Common.Utils.ResultTextProcessor.ReplaceBullets(reqBinding.Requirement.FullText);
            // Bullets are replaced first, then whitespace runs are collapsed, before the text is
            // displayed.
            initialContent = BrataTo.Common.Utils.ResultTextProcessor.ReplaceMultipleWhiteSpacesWithOneSpace(initialContent);
            var content = new Cell(initialContent);
            result.Cells.Add(content);

            // Bind the content so that the information is up to date
            var requirement = reqBinding.Requirement;
            // As a local function it captures this node's idCell and content, so each node's
            // handler updates only its own cells.
            void requirementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                var prop = (BrataTo.Analysis.Requirement)sender;
                _ = prop.OfficeId;
                // Only FullText and DisplayId are handled; other property changes, and the sheet
                // cell, are left as they are.
                switch (e.PropertyName)
                {
                    case nameof(BrataTo.Analysis.Requirement.FullText):
                        // Assigns FullText directly, so the bullet and whitespace replacement done
                        // at creation is not applied to later updates.
                        content.Text = prop.FullText;
                        break;
                    case nameof(BrataTo.Analysis.Requirement.DisplayId):
                        idCell.Text = prop.DisplayId;
                        break;
                }
            };
            // A named handler is used so that the same handler can be removed on dispose.
            requirement.PropertyChanged += requirementChanged;

            result.Disposed += (sender, e) =>
            {
                // Removing the handler stops the requirement from holding references to this
                // node's cells after the node is gone.
                requirement.PropertyChanged -= requirementChanged;
            };

            return result;
        }
    }
}
