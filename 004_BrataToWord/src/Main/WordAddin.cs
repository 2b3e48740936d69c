using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using BrataTo.Common;
using BrataTo.Common.Analysis;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Controls;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Main.Views.MainScreen;
using BrataTo.Common.Model;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Templates;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Telemetry;
using BrataTo.Word.ContentControls;
using BrataTo.Word.BrataToDocument;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.Utils;
using BrataTo.Common.Analysis.TermAnalysis;

namespace BrataTo.Word.Main
{
    /// <summary>
    /// The context which manages the lifetime of all services required for the Word Add-in
    /// for a specific document.
    /// </summary>
    internal sealed partial class WordDocumentServiceContext : IServiceContext
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WordAddinServiceContext));
        
        /// <inheritdoc cref="IServiceContext.ServiceProvider"/>
        public IServiceProvider ServiceProvider => _serviceContainer;

        /// <inheritdoc cref="IServiceContext.Disposed"/>
        public event System.Action Disposed;

        private readonly QvsServiceProvider _serviceContainer;


        private readonly Microsoft.Office.Interop.Word.Document _document;
        private bool _disposedValue;
        private readonly WordHighlightingService _highlightingService;
        private readonly PerDocumentSettingsModel _perDocumentSettings;

        /// <summary>
        /// Builds the document-level services on top of the session's services and binds the
        /// content controls already in the document. Both arguments are required.
        /// </summary>
        public WordDocumentServiceContext(
                IContextHandle<SessionServiceContext> sessionHandle,
                Microsoft.Office.Tools.Word.Document document)
        {
            //Check validity of parameters.
            if (sessionHandle == null) throw new System.ArgumentNullException(nameof(sessionHandle));
            _hostDocument = document ?? throw new System.ArgumentNullException(nameof(document));

            //Store the Word COM object.
            _document = document.InnerObject;

            _disposedValue = false;


            _logger.DebugFormat("Creating {0}...", nameof(WordDocumentServiceContext));
            // The timing is used only for the debug log below.
            var watch = System.Diagnostics.Stopwatch.StartNew();

            // The session's provider is the parent, so document services can resolve session-level
            // services.
            var builder = new ContextBuilder(sessionHandle.Context.ServiceProvider);

            builder.AddRequired(sessionHandle);
            builder.AddRequired(_hostDocument);
            // The custom properties are registered so document services can read and write values
            // stored in the file.
            builder.AddRequired<Microsoft.Office.Core.DocumentProperties>(_hostDocument.InnerObject.CustomDocumentProperties);
            builder.AddService<IDocumentSaveStateService, WordSaveStateService>();
            builder.AddService<PerDocumentSettingsModel>();
            builder.AddService<RequirementControlTracker>();
            builder.AddService<RequirementBindingManager>();
            builder.AddService<IHighlightingService, WordHighlightingService>();
            builder.AddService<QVSDocument, WordDocument>();
            builder.AddService<IRequirementsModel, RequirementsModel<WordRequirementBinding>>();
            builder.AddService<QwlService>();
            builder.AddService<AnalysisResultManager>();

            //Create the container.
            _serviceContainer = (QvsServiceProvider)builder.Build();

            //Get the actual settings object.
            _perDocumentSettings = _serviceContainer.GetRequired<PerDocumentSettingsModel>();

            //We know this should exist, since the renderer should have already been created.
            _highlightingService = _serviceContainer.GetRequired<WordHighlightingService>();

            //Bind any loaded content controls.
            _serviceContainer.GetRequired<RequirementBindingManager>()
                .BindExistingControls();

            //Remove callbacks when this document is closed.
            _hostDocument.Disposed += Document_Disposed;

            watch.Stop();
            _logger.DebugFormat("{0} created in {1} seconds.", nameof(WordDocumentServiceContext), watch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Fires when the VSTO document closes, so the context is torn down with it.
        /// </summary>
        private void Document_Disposed(object sender, EventArgs e)
        {
            Dispose();
        }

        public void Dispose()
        {
            // The guard makes Dispose run once only, since both Document_Disposed and an outside
            // call to Dispose can reach it.
            if (_disposedValue == false)
            {
                //We've been disposed.
                _disposedValue = true;

                //Remove the event handler.
                _hostDocument.Disposed -= Document_Disposed;

                //If this document is still open, we need to remove the bg coloring.
                var documents = Globals.ThisAddIn.Application.Documents.Cast<Microsoft.Office.Interop.Word.Document>();
                // When Dispose runs because the document closed, the document is no longer in
                // Word's collection and its highlighting is left alone.
                if (documents.Contains(_document))
                {
                    // Background coloring is switched off in the settings before the existing
                    // highlighting is cleared from the document.
                    _perDocumentSettings.BackgroundColorEnabled = false;
                    _highlightingService.ClearHighlighting();
                }

                //Publish the dispose event.
                try
                {
                    // Subscribers are notified before the container is disposed, so they can still
                    // use its services. Their exceptions are logged so that the container is
                    // disposed regardless.
                    Disposed?.Invoke();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception on dispose.", ex);
                }

                //Dispose the service container.
                _serviceContainer.Dispose();
            }
        }

    }

    /// <summary>
    /// Holds the services for one Word window. Its parent is the document context, so windows on
    /// the same document share document-level services.
    /// </summary>
    internal sealed class WordWindowServiceContext : IServiceContext
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WordWindowServiceContext));

        /// <inheritdoc cref="IServiceContext.ServiceProvider"/>
        public IServiceProvider ServiceProvider => _serviceContainer;

        private readonly QvsServiceProvider _serviceContainer;

        public WordWindowServiceContext(
                IContextHandle<WordDocumentServiceContext> documentContextHandle,
                object window)
        {
            if (documentContextHandle == null) throw new ArgumentNullException(nameof(documentContextHandle));
            if (window == null) throw new ArgumentNullException(nameof(window));

            _logger.DebugFormat("Creating {0}...", nameof(WordWindowServiceContext));

            // The document's provider is the parent of this window's container.
            var builder = new ContextBuilder(documentContextHandle.Context.ServiceProvider);

            builder.AddRequired(documentContextHandle);
            builder.AddRequired((Window)window);

            var winSvc = documentContextHandle.Context.ServiceProvider.GetRequired<ITriggeringWindowService>();
            // Registers the Win32 handle of this window for window-level services that need one.
            builder.AddRequired<IWin32Window>(winSvc.GetFromContext(window));

            builder.AddService<DocumentViewService>();
            builder.AddService<IMarkingOptionProvider, WordMarkingOptionProvider>();
            builder.AddService<IRequirementTextReplacer, WordSelectionProvider>();
            builder.AddService<IRequirementSelectionProvider, WordSelectionProvider>();
            builder.AddService<IMarkingEraser, WordMarkingEraser>();
            builder.AddService<ITemplateService, WordTemplateService>();
            builder.AddService<TemplateAdder>();
            builder.AddService<IMarkingControl, WordMarkingControl>();
            builder.AddService<MainUserControlBase>(OfficeAppType.Word);

            builder.AddService<TermDefinitionControl>();
            builder.AddService<RequirementSimilarityDiffControl>();
            // The task pane is created for this window in the add-in's task pane collection.
            builder.AddService<QvsTaskPane>(window, Globals.ThisAddIn.CustomTaskPanes);
            builder.AddService<ScreenController>();
            builder.AddService<ISnapshotEnabledStateService, SnapshotEnabledStateServiceBase>();

            _serviceContainer = (QvsServiceProvider)builder.Build();

            // The screen controller is activated as soon as the window's services exist.
            _serviceContainer.GetRequired<ScreenController>().Activate(true);

            _logger.DebugFormat("Creating {0}...", nameof(WordWindowServiceContext));
        }

        public void Dispose()
        {
            _serviceContainer.Dispose();
        }
    }

    /// <summary>
    /// Creates a ribbon controller for each window. It reuses a document context for windows that
    /// share a document id and starts a new session otherwise.
    /// </summary>
    internal sealed class WordRibbonControllerFactory : IRibbonControllerFactory
    {
        //Every Add-in has its own context factory.
        private readonly WordAddinServiceContext _parentContext;

        //Used to create sessions for new documents.
        private readonly SessionServiceContextFactory _sessionFactory;

        //We remember contexts that refer to the same document.
        private readonly SharedContextRegistry<WordDocumentServiceContext> _documentContextRegistry;


        /// <summary>
        /// Creates a new ribbon controller factory.
        /// </summary>
        public WordRibbonControllerFactory(WordAddinServiceContext serviceContext)
        {
            _parentContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
            _sessionFactory = serviceContext.GetRequired<SessionServiceContextFactory>();
            // Starts empty, and each factory keeps its own registry.
            _documentContextRegistry = new SharedContextRegistry<WordDocumentServiceContext>();
        }

        /// <summary>
        /// Creates a new ribbon controller, and dependent contexts, for a given context and id.
        /// </summary>
        async Task<RibbonController> IRibbonControllerFactory.CreateAsync(object context, int contextId)
        {
            //Get the word host document.
            if (context == null) throw new ArgumentNullException(nameof(context));
            // The context must be a Word Window, or the cast throws InvalidCastException.
            Microsoft.Office.Interop.Word.Document document = ((Window)context).Document;

            // The id is kept in the document's custom properties and keys the registry, so every
            // window on the same document shares one document context.
            var documentId = DocumentId.GetOrMake(document.CustomDocumentProperties);
            // The returned counter is not used here. The call is made for its effect on the
            // document's custom properties before any context is built.
            RequirementIdCounter.GetOrMake(document.CustomDocumentProperties);

            //Find or create a context to use for the word document.
            if (!_documentContextRegistry.TryGetHandle(documentId, out IContextHandle<WordDocumentServiceContext> documentContextHandle))
            {
                //If there's no trace of a session for this document anywhere... create one.
                var sessionContextHandle = await _sessionFactory.MakeHandleAsync();
                if (sessionContextHandle == null)
                {
                    //This happens if we try to create the context while it's being shut down.
                    return null;
                }

                // There's a bug in Word where if a document has not yet been saved, it
                // still remembers any custom doc properties that were set on a previous deleted document.
                // So for now, in this specific case we have to mark it as dirty, so that next time we save it
                // we also save these values to the file.
                if (string.IsNullOrEmpty(document.Path) && string.Equals(document.FullName, "Document1", StringComparison.CurrentCulture))
                {
                    document.Saved = false;
                }

                // The VSTO host object is needed because the document context subscribes to its
                // Disposed event.
                var hostDocument = Globals.Factory.GetVstoObject(document);

                var documentContext = new WordDocumentServiceContext(sessionContextHandle, hostDocument);
                // Later windows on the same document find this handle through the registry and
                // skip creating a new session.
                documentContextHandle = _documentContextRegistry.RegisterContext(documentId, documentContext);
            }

            //Create a new window context to go with the new contextId.
            WordWindowServiceContext windowContext = new WordWindowServiceContext(documentContextHandle, context);

            // The controller holds the shared document context and this window's own context.
            return new WordRibbonController(contextId, documentId, documentContextHandle.Context, windowContext);
        }
    }
}
