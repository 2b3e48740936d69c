using System;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using BrataTo.Common;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Telemetry;
using BrataTo.Common.BrataToDocument;
using BrataTo.Core;
using BrataTo.Word.BrataToDocument;

namespace BrataTo.Word.Main
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Represents a service context for initializing and managing services related to the Word application within the
    /// Quality Authoring tool.
    /// </summary>
    /// <remarks>This context sets up telemetry, service registration, and Word-specific service
    /// implementations, adding services such as data cleaning, configuration, telemetry management, and a Word ribbon UI 
    /// to a service container. Implements <see cref="IDisposable"/> to ensure proper cleanup of telemetry and service resources
    /// when the context is no longer needed.</remarks>
    internal sealed class WordRibbonServiceContext : IServiceContext, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordRibbonServiceContext));
        private readonly QvsServiceProvider _serviceContainer;

        public IServiceProvider ServiceProvider => _serviceContainer;

        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        public WordRibbonServiceContext(System.IServiceProvider serviceProvider)
        {
            _logger.Debug("Creating WordRibbonServiceContext...");

            ContextBuilder builder = new ContextBuilder(serviceProvider);

            SystemSettingsWrapper settings = new SystemSettingsWrapper();
            string systemId = _telemetryClient.GetCurrentlyTrackedSystemID();
            ManualSender manualSender = new ManualSender();
            TelemetrySender sender = new TelemetrySender(new GMailSender(systemId, manualSender));
            TelemetryPackager packager = new TelemetryPackager();
            // Telemetry is registered as required, and it sends through the sender chain built
            // above, which is tied to the tracked system id.
            builder.AddRequired<ITelemetryRequestManager>(new TelemetryRequestManager(settings, sender, packager));

            // Add services here
            builder.AddService<IDataCleaningService, WordDataCleaningService>();
            builder.AddService<ITriggeringWindowService, WordWindowService>();
            builder.AddService<IConfigurationFormFactory, ConfigFormFactory>();
            builder.AddService<IDocStateChecker, WordDocStateChecker>();
            builder.AddService<RibbonControllerRegistry>();
            builder.AddService<BusyScopeProvider, WordBusyScopeProvider>();
            builder.AddService<ServerDataFactory>(OfficeAppType.Word);

            // IMPORTANT: Adding IRibbonExtensibility like this means it is injected into constructors as
            // IRibbonExtensibility, so the constructor must have a parameter like IRibbonExtensibility ribbonCtrl, rather than MainRibbon. 
            builder.AddService<IRibbonExtensibility, MainRibbon>();

            // Build returns the provider interface; the cast is needed because Dispose is called
            // on the concrete container.
            _serviceContainer = (QvsServiceProvider)builder.Build();

            _logger.Debug("WordRibbonServiceContext created.");
        }

        public void Dispose()
        {
            // Tracking is ended before the services are disposed.
            this._telemetryClient.EndTracking();
            _serviceContainer.Dispose();
        }

        private sealed class WordWindowService : ITriggeringWindowService
        {
            public IWin32Window GetFromRibbonControl(IRibbonControl control)
            {
                object context = control.Context;
                return GetFromContext(context);
            }

            public IWin32Window GetFromContext(object context)
            {
                // The context must be a Word window; any other object makes the cast throw
                // InvalidCastException.
                Word.Window winObj = (Word.Window)context;
                return new Win32Window(winObj.Hwnd);
            }

            public int GetWindowId(object window)
            {
                // Returns 0 when the object is not a Word window or is null.
                return (window as Word.Window)?.Hwnd ?? 0;
            }

            public IWin32Window GetCurrentWindow()
            {
                return GetFromContext(Globals.ThisAddIn.Application.ActiveWindow);
            }

            private sealed class Win32Window(int windowHandle) : IWin32Window
            {
                /// <summary>
                /// The handle is taken from Word's Hwnd integer and only wraps it; this object
                /// neither owns nor closes the window.
                /// </summary>
                public IntPtr Handle { get; } = (IntPtr)windowHandle;
            }
        }
    }
}
