/*
 * Builds the service container for one Excel workbook on top of the session's provider. It
 * registers the workbook, its interop object and its custom document properties alongside the
 * per-workbook services. It then resolves the name binding manager and highlighting service and
 * binds the existing names. The context disposes itself when the workbook's Shutdown event fires.
 * Dispose runs once: it unhooks Shutdown, restores fills and clears highlights only while the
 * interop workbook is still in the application's Workbooks, raises Disposed with any exception
 * logged, and disposes the container last.
 */
using System;
using System.Linq;
using log4net;
using BrataTo.Common.Analysis;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Excel.BrataToDocument;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.Utils;

namespace BrataTo.Excel.Main
{
    /// <summary>
    /// The services of one workbook, shared by all its windows, built on the session's services;
    /// it binds the marks already in the workbook and ends when the workbook closes.
    /// </summary>
    internal sealed class ExcelWorkbookServiceContext : IServiceContext
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelWorkbookServiceContext));

        private readonly QvsServiceProvider _serviceContainer;
        private readonly Microsoft.Office.Tools.Excel.Workbook _hostWorkbook;
        private readonly NameBindingManager _bindingManager;
        private readonly ExcelHighlightingService _highlightingService;
        private bool _disposedValue;

        public IServiceProvider ServiceProvider => _serviceContainer;

        public event Action Disposed;

        public ExcelWorkbookServiceContext(IContextHandle<SessionServiceContext> sessionHandle, Microsoft.Office.Tools.Excel.Workbook workbook)
        {
            // Checked up front because its Context supplies the parent provider a few lines below.
            if (sessionHandle == null) throw new ArgumentNullException(nameof(sessionHandle));
            _hostWorkbook = workbook ?? throw new ArgumentNullException(nameof(workbook));

            _logger.DebugFormat("Creating {0}...", nameof(ExcelWorkbookServiceContext));
            var builder = new ContextBuilder(sessionHandle.Context.ServiceProvider);
            builder.AddRequired(sessionHandle);
            builder.AddRequired(workbook);
            builder.AddRequired(workbook.InnerObject);
            // Registered under the Office DocumentProperties type so that services can ask for it
            // by that type.
            builder.AddRequired<Microsoft.Office.Core.DocumentProperties>(workbook.InnerObject.CustomDocumentProperties);
            builder.AddService<IDocumentSaveStateService, ExcelSaveStateService>();
            builder.AddService<PerDocumentSettingsModel>();
            builder.AddService<NameBindingManager>();
            builder.AddService<IHighlightingService, ExcelHighlightingService>();
            builder.AddService<QVSDocument, ExcelDocument>();
            builder.AddService<IRequirementsModel, RequirementsModel<NameBinding>>();
            builder.AddService<QwlService>();
            builder.AddService<AnalysisResultManager>();
            _serviceContainer = (QvsServiceProvider)builder.Build();

            _bindingManager = _serviceContainer.GetRequired<NameBindingManager>();
            _highlightingService = _serviceContainer.GetRequired<ExcelHighlightingService>();
            // Runs only after the container is built, so the manager's own dependencies are
            // already resolvable.
            _bindingManager.BindExistingNames();

            // Subscribed last, so if anything above throws, no Shutdown handler is left pointing
            // at a half-built context.
            _hostWorkbook.Shutdown += Workbook_Shutdown;
        }

        private void Workbook_Shutdown(object sender, EventArgs e) => Dispose();

        public void Dispose()
        {
            if (_disposedValue)
                return;
            // The flag is set before any work, so a second call, for example Shutdown arriving
            // during Dispose, returns at once.
            _disposedValue = true;
            _hostWorkbook.Shutdown -= Workbook_Shutdown;

            // A workbook still open gets its own fills back and loses the highlights.
            var application = _hostWorkbook.InnerObject.Application;
            if (application.Workbooks.Cast<Microsoft.Office.Interop.Excel.Workbook>().Contains(_hostWorkbook.InnerObject))
            {
                _bindingManager.ClearBackground();
                _highlightingService.ClearHighlighting();
            }

            try
            {
                // Subscribers run while the container is still alive, so they can still use its
                // services. A subscriber that throws is logged and does not stop the container
                // from being disposed.
                Disposed?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception on dispose.", ex);
            }

            _serviceContainer.Dispose();
        }
    }
}
