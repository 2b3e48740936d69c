/*
 * Builds the add-in's top-level service container on top of a parent provider, all within the
 * constructor. It registers a telemetry request manager assembled from system settings, a sender
 * and a packager. It also registers the Excel implementations of shared services such as data
 * cleaning, window lookup, configuration forms, document state checks, busy scopes, server data
 * and the ribbon. It then builds the container once and logs how many seconds that took. Dispose
 * ends telemetry tracking and then disposes the container. The nested window service turns Excel
 * windows and ribbon controls into IWin32Window wrappers around their Hwnd.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Main.Views.MainScreen;
using BrataTo.Common.Telemetry;
using BrataTo.Common.BrataToDocument;
using BrataTo.Core;
using Window = Microsoft.Office.Interop.Excel.Window;

namespace BrataTo.Excel.Main
{
    public sealed class ExcelRibbonServiceContext : IServiceContext, IDisposable
    {
        private QvsServiceProvider _serviceContainer;
        public IServiceProvider ServiceProvider => _serviceContainer;

        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        
        public ExcelRibbonServiceContext(IServiceProvider parentProvider)
        {
            var builder = new ContextBuilder(parentProvider);
            _logger.DebugFormat("Creating {0}...", nameof(ExcelRibbonServiceContext));
            Stopwatch sw = new Stopwatch();
            sw.Start();

            var settingsWrapper = new SystemSettingsWrapper();
            var systemId = _telemetryClient.GetCurrentlyTrackedSystemID();
            var noSendImpl = new ManualSender();
            var sender = new TelemetrySender(new GMailSender(systemId, noSendImpl));
            var packager = new TelemetryPackager();
            // The telemetry manager is handed over as a ready-made instance, while the services
            // registered after it are given only as types, or as a type plus constructor
            // arguments.
            builder.AddRequired<ITelemetryRequestManager>(
                new TelemetryRequestManager(settingsWrapper, sender, packager));
            builder.AddService<IDataCleaningService, ExcelDataCleaningService>();
            builder.AddService<ITriggeringWindowService, ExcelWindowService>();
            builder.AddService<IConfigurationFormFactory, ConfigFormFactory>();
            builder.AddService<IDocStateChecker, BrataToDocument.ExcelDocStateChecker>();
            builder.AddService<RibbonControllerRegistry>();
            builder.AddService<BusyScopeProvider, ExcelBusyScopeProvider>();
            builder.AddService<ServerDataFactory>(OfficeAppType.Excel);
            builder.AddService<IRibbonExtensibility, MainRibbon>();
            
            // The cast assumes the builder produces a QvsServiceProvider; any other provider type
            // throws InvalidCastException here.
            _serviceContainer = (QvsServiceProvider)builder.Build();
            
            sw.Stop();
            _logger.DebugFormat("{0} created in {1}.", nameof(ExcelRibbonServiceContext), sw.Elapsed.TotalSeconds);
        }

        public void Dispose()
        {
            // Tracking is ended on the client created by this context before the container and the
            // services it owns are disposed.
            _telemetryClient.EndTracking();
            _serviceContainer.Dispose();
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelRibbonServiceContext));
        
        private sealed class ExcelWindowService : ITriggeringWindowService
        {
            public IWin32Window GetFromRibbonControl(IRibbonControl control)
            {
                object context = control.Context;
                return GetFromContext(context);
            }

            /// <summary>
            /// The direct cast means a context that is not an Excel Window throws, unlike
            /// GetWindowId, which tolerates other objects.
            /// </summary>
            public IWin32Window GetFromContext(object context) => new Win32Window(((Window)context).Hwnd);

            public int GetWindowId(object window)
            {
                // Any argument that is not an Excel Window, including null, yields id 0 rather
                // than an exception.
                return window is Window excelWindow ? excelWindow.Hwnd : 0;
            }

            public IWin32Window GetCurrentWindow() => GetFromContext(Globals.ThisAddIn.Application.ActiveWindow);

            private sealed class Win32Window : IWin32Window
            {
                public IntPtr Handle { get; }

                public Win32Window(int windowHandle)
                {
                    // Excel reports Hwnd as an int, so it is widened to IntPtr to satisfy
                    // IWin32Window.
                    Handle = (IntPtr)windowHandle;
                }
            }
        }
    }
}
