/*
 * Creates the per-window service container layered over the shared workbook context. The
 * constructor builds a child container on the workbook's provider and registers the workbook
 * handle, the Excel window, its Win32 wrapper and the window's selection, marking, template, task
 * pane and UI services. It then activates the screen controller and subscribes to edit-mode
 * events. Entering cell edit passes the active cell to the workbook's highlighting service right
 * away. Leaving edit mode posts the commit to the global sync context to run later. Dispose
 * removes both handlers before disposing the container, so no edit event reaches a disposed
 * window.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Templates;
using BrataTo.Excel.RequirementMarking;
using BrataTo.Excel.RequirementMarking.Options;
using BrataTo.Excel.Utils;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Main.Views.MainScreen;

using BrataTo.Excel.NamedRanges;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Utils;
using BrataTo.Core;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BrataTo.Excel.Main
{
    internal sealed class ExcelWindowServiceContext : IServiceContext, IDisposable
    {
        private readonly QvsServiceProvider _serviceContainer;
        private readonly IEditModeEventPublisher _editModePublisher;
        private readonly Application _excelApplication;
        private readonly ExcelHighlightingService _highlightingService;

        public IServiceProvider ServiceProvider => _serviceContainer;

        public ExcelWindowServiceContext(IContextHandle<ExcelWorkbookServiceContext> workbookHandle, object window)
        {
            if (workbookHandle == null) throw new ArgumentNullException(nameof(workbookHandle));
            if (window == null) throw new ArgumentNullException(nameof(window));
    
            _logger.DebugFormat("Creating {0}...", nameof(ExcelWindowServiceContext));
            Stopwatch sw = new Stopwatch();
            sw.Start();
    
            // The builder is given the workbook context's provider as its parent, so this
            // container sits one level below the shared workbook context.
            var builder = new ContextBuilder(workbookHandle.Context.ServiceProvider);
            builder.AddRequired(workbookHandle);
            builder.AddRequired((Window)window);
            var triggeringWindowService = workbookHandle.Context.GetRequired<ITriggeringWindowService>();
            // The window service is resolved through the workbook context and turns the window
            // into an IWin32Window, which is registered as a required service of this window.
            builder.AddRequired(triggeringWindowService.GetFromContext(window));
    
            // ExcelSelectionProvider is registered twice, once for text replacement and once for
            // selection lookup.
            builder.AddService<IRequirementTextReplacer, ExcelSelectionProvider>();
            builder.AddService<IRequirementSelectionProvider, ExcelSelectionProvider>();
            builder.AddService<IMarkingEraser, ExcelMarkingEraser>();
            // The outer object array holds the constructor arguments: one argument, an array with
            // a single SelectedCellsMarkingOption created from the workbook provider.
            builder.AddService<IMarkingOptionProvider, ExcelMarkingOptionProvider>(
                new object[] { new[] { workbookHandle.Context.ServiceProvider.CreateInstance<SelectedCellsMarkingOption>() } });
            builder.AddService<ITemplateService, ExcelTemplateService>();
            builder.AddService<TemplateAdder>();
            builder.AddService<IMarkingControl, ExcelMarkingControl>();
            builder.AddService<MainUserControlBase>(OfficeAppType.Excel);
            builder.AddService<TermDefinitionControl>();
            builder.AddService<RequirementSimilarityDiffControl>();
            // The task pane is given both the window and the add-in's CustomTaskPanes collection.
            builder.AddService<QvsTaskPane>(window, Globals.ThisAddIn.CustomTaskPanes);
            builder.AddService<ISnapshotEnabledStateService, ExcelSnapshotEnabledStateService>();
            // The Excel Application is registered here so it can be resolved into the field used
            // by the edit-start handler.
            builder.AddRequired(Globals.ThisAddIn.Application);
            builder.AddService<IEditModeEventPublisher, ExcelEditModeEventPublisher>();
            builder.AddService<ScreenController>();
     
            _serviceContainer = (QvsServiceProvider)builder.Build();
            
            var screenController = _serviceContainer.GetRequired<ScreenController>();
            // The screen controller is activated as soon as the container is built, before the
            // edit-mode handlers are attached.
            screenController.Activate(true);
            
            _editModePublisher = _serviceContainer.GetRequired<IEditModeEventPublisher>();
            _excelApplication = _serviceContainer.GetRequired<Application>();
            _highlightingService = workbookHandle.Context.GetRequired<ExcelHighlightingService>();
            // Handlers are attached only after the publisher, the application and the highlighting
            // service are all assigned, so neither handler can run with a null field.
            _editModePublisher.EditModeOn += OnEditModeOn;
            _editModePublisher.EditModeOff += OnEditModeOff;
      
            sw.Stop();
            _logger.DebugFormat("{0} created in {1}.", nameof(ExcelWindowServiceContext), sw.Elapsed.TotalSeconds);
        }

        public void Dispose()
        {
            if (_editModePublisher != null)
            {
                _editModePublisher.EditModeOn -= OnEditModeOn;
                _editModePublisher.EditModeOff -= OnEditModeOff;
            }
            _serviceContainer.Dispose();
        }
        
        private void OnEditModeOn(object sender, EventArgs e)
        {
            // The cell is declared outside the try so that the finally block can release the COM
            // object even when HandleCellEditStart throws; if reading ActiveCell itself fails,
            // null is passed to ReleaseComObjects.
            Range cell = null;
            try
            {
                cell = _excelApplication.ActiveCell;
                _highlightingService.HandleCellEditStart(cell);

            }
            catch (Exception ex)
            {
                // The failure is only logged as a warning, so an error in highlighting never
                // propagates out of the edit-mode event.
                _logger.Warn($"OnEditModeOn: edit start failed: {ex.Message}");
            }
            finally { ComUtils.ReleaseComObjects(cell); }
        }

        private void OnEditModeOff(object sender, EventArgs e)
        {
            // The commit is deferred through GlobalSyncContext instead of running inside the
            // event; the delegate catches its own exceptions because it runs later, outside this
            // handler's try scope.
            GlobalSyncContext.Post(() =>
            {
                try { _highlightingService.HandleCellEditCommit(); }
                catch (Exception ex) { _logger.Warn($"OnEditModeOff: edit commit failed: {ex.Message}"); }
            });
        }
     
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelWindowServiceContext));
    }
}
