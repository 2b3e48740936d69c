using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Templates;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.IdentityManagement;
using BrataTo.Tests.Session;
using BrataTo.Word.ContentControls;
using BrataTo.Word.Main;
using BrataTo.Word.RequirementMarking;
using Microsoft.Office.Tools;
using WordApi = Microsoft.Office.Interop.Word;

namespace BrataTo.Tests.Word
{
    /// <summary>
    /// The Word add-in behind the licence, joined as the program joins it: one stand-in Word
    /// with the add-in's generated ThisAddIn half initialised (as the VSTO runtime does), the
    /// ribbon and add-in contexts ThisAddIn builds, a session context built directly from its own
    /// classes (the licence refuses), the document context as WordRibbonControllerFactory builds
    /// it and the window services as WordWindowServiceContext builds them, without what Mono
    /// cannot load (MainUserControlBase, task pane, screen controller).
    /// </summary>
    internal sealed class WordSession : IDisposable
    {
        public const string Text =
            "# Requirements\n" +
            "The pump shall start within 5 s.\n" +
            "The valve shall open within 2 s.\n" +
            "The alarm shall sound at 90 dB.\n" +
            "The fan shall run at 50 rpm.\n" +
            "Some notes.\n" +
            "|ID|Text|\n" +
            "|R1|The motor shall stop.|\n" +
            "|R2|The lamp shall blink.|\n" +
            "Between tables.\n" +
            "|The heater shall warm.|The door shall lock.|\n" +
            "End.\n";

        private static WordApi.Application _app;
        private static WordRibbonServiceContext _ribbon;
        private static WordAddinServiceContext _addin;

        public WordApi.Document Doc { get; private set; }
        public WordApi.Window Window => Doc.ActiveWindow;
        public Microsoft.Office.Tools.Word.Document Host { get; private set; }
        public WordDocumentServiceContext DocContext { get; private set; }
        public IServiceProvider WindowServices { get; private set; }
        private SessionServiceContext _session;
        private ConnectionManager _connection;
        private QvsServiceProvider _window;
        private string _made;

        /// <summary>Runs on the UI thread (UiThread.Run).</summary>
        public static async Task<WordSession> OpenAsync(StandInServer server, string file = null)
        {
            SessionSupport.EnsureAddInStarted();
            GlobalSyncContext.Init();
            if (_app == null)
            {
                _app = new WordApi.Application();
                var addIn = new BrataTo.Word.ThisAddIn(new Microsoft.Office.Tools.Word.ApplicationFactory(), new Services(_app));
                ((IStartup)addIn).Initialize();
                _ribbon = new WordRibbonServiceContext(new QvsServiceProvider());
                _addin = new WordAddinServiceContext(_ribbon);
            }
            string made = null;
            if (file == null)
            {
                file = made = Path.Combine(Path.GetTempPath(), "bratato-word-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(file, Text.Replace("\n", Environment.NewLine));
            }

            var s = new WordSession { _made = made };
            s.Doc = _app.Documents.Open(file);
            await s.OpenContextsAsync(server);
            return s;
        }

        private async Task OpenContextsAsync(StandInServer server)
        {
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Word, server.QtsUrl, null, "qts");
            var (client, strategy, _, features, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            var connection = new ConnectionManager(strategy, new ServerStatusChangeMonitor(client), client, serverData);
            var configurations = new ConfigurationManager(connection, new QtsConfigurationNameValidator((QtsClient)client));
            _connection = connection;
            _session = new SessionServiceContext(_addin.ServiceProvider, connection, configurations, features);

            // WordRibbonControllerFactory.CreateAsync
            var documentId = DocumentId.GetOrMake(Doc.CustomDocumentProperties);
            RequirementIdCounter.GetOrMake(Doc.CustomDocumentProperties);
            var sessions = new SharedContextRegistry<SessionServiceContext>();
            var sessionHandle = sessions.RegisterContext(documentId, _session);
            // Disposing a session shows the WPF logging-out popup, which Mono cannot load: a
            // second handle keeps the session open when the document context lets go of it.
            sessions.TryGetHandle(documentId, out _);
            Host = BrataTo.Word.Globals.Factory.GetVstoObject(Doc);
            DocContext = new WordDocumentServiceContext(sessionHandle, Host);
            var documentHandle = new SharedContextRegistry<WordDocumentServiceContext>().RegisterContext(documentId, DocContext);

            // WordWindowServiceContext
            var builder = new ContextBuilder(DocContext.ServiceProvider);
            builder.AddRequired(documentHandle);
            builder.AddRequired(Window);
            builder.AddRequired<IWin32Window>(DocContext.ServiceProvider.GetRequired<ITriggeringWindowService>().GetFromContext(Window));
            builder.AddService<DocumentViewService>();
            builder.AddService<IMarkingOptionProvider, WordMarkingOptionProvider>();
            builder.AddService<IRequirementTextReplacer, WordSelectionProvider>();
            builder.AddService<IRequirementSelectionProvider, WordSelectionProvider>();
            builder.AddService<IMarkingEraser, WordMarkingEraser>();
            builder.AddService<ITemplateService, WordTemplateService>();
            builder.AddService<TemplateAdder>();
            builder.AddService<IMarkingControl, WordMarkingControl>();
            _window = (QvsServiceProvider)builder.Build();
            WindowServices = _window;
        }

        public T Get<T>() => (T)WindowServices.GetService(typeof(T));

        public RequirementsModel<WordRequirementBinding> Model => Get<RequirementsModel<WordRequirementBinding>>();

        /// <summary>The requirement ids (control titles) in document order.</summary>
        public string[] Ids => Model.GetAllRequirements().Select(b => b.Requirement.DisplayId).ToArray();

        public string[] Texts => Model.GetAllRequirements().Select(b => b.Requirement.FullText.Trim('\r', '\a', '\n')).ToArray();

        /// <summary>Selects from the start of the first to the end of the last match; without the last, puts the caret at the first.</summary>
        public void Select(string from, string to = null)
        {
            string text = Doc.Content.Text;
            int start = text.IndexOf(from, StringComparison.Ordinal);
            int end = to == null ? start : text.IndexOf(to, StringComparison.Ordinal) + to.Length;
            Doc.Range(start, end).Select();
        }

        /// <summary>Lets the posted (deferred) events of the document run.</summary>
        public static async Task Flush()
        {
            await Task.Yield();
            await Task.Yield();
        }

        /// <summary>Closes the window level, the document context and the document.</summary>
        public void CloseDocument()
        {
            _window?.Dispose();
            _window = null;
            Doc.Close(false);
        }

        public void Dispose()
        {
            if (_window != null)
                CloseDocument();
            _connection?.Dispose();
            if (_made != null)
                File.Delete(_made);
        }

        private sealed class Services : IServiceProvider
        {
            private readonly object _application;
            public Services(object application) { _application = application; }
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(_application) ? _application : null;
        }
    }
}
