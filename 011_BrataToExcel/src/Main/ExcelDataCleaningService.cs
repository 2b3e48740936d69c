/*
 * Finds and erases add-in tracking data in the workbook behind an Excel Window passed as context:
 * the document id in custom document properties, per-sheet id column data, named-range property
 * data and requirement names. HasData stops at the first kind it finds; CleanData erases them all
 * in that order.
 */
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.Main;
using BrataTo.Common.Utils;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.RequirementMarking;
using System;

namespace BrataTo.Excel.Main
{
    internal class ExcelDataCleaningService : IDataCleaningService
    {
        public event EventHandler<string> BeforeClean;

        public bool HasData(object context)
        {
            Workbook wb = ((Window)context).Parent; // context is the Window
            dynamic docIdData = DocumentId.Get(wb.CustomDocumentProperties);

            if (docIdData != null)
                return true;

            foreach (Worksheet ws in wb.Worksheets)
                if (SheetBinding.HasIdColumnData(ws))
                    return true;

            foreach (Name name in wb.Names)
                if (name.IsRequirement())
                    return true;

            return false;
        }

        public void CleanData(object context)
        {
            Workbook wb = ((Window)context).Parent; // context is the Window
            dynamic docIdData = DocumentId.Get(wb.CustomDocumentProperties);
            if (docIdData != null)
            {
                // Subscribers receive the document id while it still exists, before it is erased.
                BeforeClean?.Invoke(this, docIdData);
                DocumentId.CleanDocIdData(wb.CustomDocumentProperties);
            }
            foreach (Worksheet ws in wb.Worksheets)
                SheetBinding.CleanIdColumnData(ws);
            NameBindingManager.CleanNamedRangePropertyData(wb);
            // Names are copied into a list first so deleting them doesn't change the collection
            // being enumerated.
            foreach (Name name in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Name>(wb.Names)))
                if (name.IsRequirement())
                    name.Delete();
        }
    }
}
