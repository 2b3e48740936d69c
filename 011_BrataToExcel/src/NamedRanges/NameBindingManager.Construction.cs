/*
 * Sets up a NameBindingManager for one workbook. It takes the interop workbook from the VSTO
 * wrapper and starts empty collections: bindings keyed by string id, sheet bindings and recycled
 * names. It subscribes to settings changes and to the workbook's sheet-delete, before-save and
 * sheet-change events. Dispose removes those four handlers once, guarded by a flag.
 */
using System;
using System.Collections.Generic;
using BrataTo.Common.Model;

namespace BrataTo.Excel.NamedRanges
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal sealed partial class NameBindingManager
    {
        public NameBindingManager(Microsoft.Office.Tools.Excel.Workbook workbook, PerDocumentSettingsModel settingsModel)
        {
            // A null wrapper and a wrapper whose InnerObject is null both end in
            // ArgumentNullException.
            _workbook = workbook?.InnerObject ?? throw new ArgumentNullException(nameof(workbook));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _bindings = new Dictionary<string, NameBinding>();
            _sheetBindings = new List<SheetBinding>();
            _nameRecycleBin = new List<Excel.Name>();

            _settingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            _workbook.SheetBeforeDelete += Workbook_SheetBeforeDelete;
            _workbook.BeforeSave += Workbook_BeforeSave;
            _workbook.SheetChange += Workbook_SheetChange;
        }

        [System.Runtime.CompilerServices.IndexerName("Binding")]
        public NameBinding this[string id] => Item(id);

        public void Dispose()
        {
            if (_disposedValue)
                return;
            _disposedValue = true;
            _settingsModel.PropertyChanged -= SettingsModel_PropertyChanged;
            _workbook.SheetBeforeDelete -= Workbook_SheetBeforeDelete;
            _workbook.BeforeSave -= Workbook_BeforeSave;
            _workbook.SheetChange -= Workbook_SheetChange;
        }
    }
}
