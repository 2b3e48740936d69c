/*
 * Builds one ribbon controller for each Excel window while sharing one workbook-level service
 * context among all windows of the same workbook. CreateAsync takes the window's parent workbook
 * and gets a document id from the workbook's custom document properties. It looks that id up in a
 * registry. If no context is found, it asks the session factory for a session handle and registers
 * a new workbook context under the id. Each call then wraps the handle in a fresh window context.
 */
using System.Threading.Tasks;
using log4net;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Core;
using BrataTo.Common.Utils;

namespace BrataTo.Excel.Main
{
    internal sealed class ExcelRibbonControllerFactory : IRibbonControllerFactory
    {
        private readonly ExcelAddinServiceContext _parentContext;
        private readonly SessionServiceContextFactory _sessionFactory;
        private readonly SharedContextRegistry<ExcelWorkbookServiceContext> _workbookContextRegistry;

        public ExcelRibbonControllerFactory(ExcelAddinServiceContext serviceContext)
        {
            _parentContext = serviceContext ?? throw new System.ArgumentNullException(nameof(serviceContext));
            _sessionFactory = serviceContext.GetRequired<SessionServiceContextFactory>();
            _workbookContextRegistry = new SharedContextRegistry<ExcelWorkbookServiceContext>();
        }

        async Task<RibbonController> IRibbonControllerFactory.CreateAsync(object context, int contextId)
        {
            if (context == null) 
                throw new System.ArgumentNullException(nameof(context));

            // The cast throws InvalidCastException if the context is not an Excel Window, since
            // null has already been rejected.
            var window = (Window)context;
            Workbook workbook = (Workbook)window.Parent;
            
            // The id read or created from the custom document properties is the registry key that
            // lets separate windows share one workbook context.
            var docId = DocumentId.GetOrMake(workbook.CustomDocumentProperties);
         
            // Try to use existing context (another window of same workbook)
            IContextHandle<ExcelWorkbookServiceContext> contextHandle;
            if (!_workbookContextRegistry.TryGetHandle(docId, out contextHandle))
            {
                // Create new session context if one doesn't exist
                var sessionHandle = await _sessionFactory.MakeHandleAsync();
                
                // Returning null here registers nothing, so a later call for the same workbook
                // starts the session lookup again.
                if (sessionHandle == null)
                    return null;

                var vstoWorkbook = Globals.Factory.GetVstoObject(workbook);
                var workbookContext = new ExcelWorkbookServiceContext(sessionHandle, vstoWorkbook);
                contextHandle = _workbookContextRegistry.RegisterContext(docId, workbookContext);
            }

            // A window context is made on every call, even when the workbook context is reused.
            var windowContext = new ExcelWindowServiceContext(contextHandle, context);
            return new ExcelRibbonController(contextId, docId, contextHandle.Context, windowContext);
        }
        
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelRibbonControllerFactory));
    }
}
