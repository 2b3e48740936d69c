/*
 * Drives the ribbon for a single workbook. It reports the number of entries in the requirements
 * model obtained from the inherited service context, and it passes the background-mark toggle to
 * the settings model. It also destroys itself when the workbook's service context is disposed.
 */
using System;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Model;
using BrataTo.Core;
using BrataTo.Excel.NamedRanges;

namespace BrataTo.Excel.Main
{
    internal sealed class ExcelRibbonController : RibbonController
    {
        private readonly ExcelWorkbookServiceContext _workbookServiceContext;
        private readonly RequirementsModel<NameBinding> _model;

        public ExcelRibbonController(int contextId, string workbookId, ExcelWorkbookServiceContext workbookServiceContext, ExcelWindowServiceContext windowServiceContext)
            : base(contextId, workbookId, windowServiceContext)
        {
            _workbookServiceContext = workbookServiceContext ?? throw new ArgumentNullException(nameof(workbookServiceContext));
            _model = _serviceContext.GetRequired<RequirementsModel<NameBinding>>();
            // This subscription ties the controller's lifetime to the workbook context, so
            // disposing that context calls Destroy.
            _workbookServiceContext.Disposed += WorkbookServiceContext_Disposed;
        }

        public override int MarkedRequirementCount => _model.Count;

        public override void ToggleMarkBackground(bool enabled)
            => _settingsModel.BackgroundColorEnabled = enabled;

        private void WorkbookServiceContext_Disposed()
            => Destroy();

        protected override void InnerDispose()
        {
            // Detaching the handler stops the workbook context's Disposed event from reaching this
            // controller once it has been disposed.
            _workbookServiceContext.Disposed -= WorkbookServiceContext_Disposed;
            base.InnerDispose();
        }
    }
}
