/*
 * Builds the Excel side of the tests. ExcelHost starts ThisAddIn once per run inside one shared
 * Excel Application and creates one shared session context the first time it is asked. ExcelBook
 * wraps a workbook with a workbook service context on that session and a window-level service
 * container built over it. OpenAsync fills a new workbook row by row, marks it saved and then
 * calls AttachAsync; AttachAsync is also called directly for a reopened file. Tests reach window
 * services through Get and Services and workbook services through Context. Dispose disposes the
 * window container and then closes the workbook if it is still open.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Templates;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Excel;
using BrataTo.Excel.Main;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.RequirementMarking;
using BrataTo.Excel.RequirementMarking.Options;
using BrataTo.Excel.Utils;
using BrataTo.IdentityManagement;
using BrataTo.Tests.Session;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;

namespace BrataTo.Tests.Excel
{
    /// <summary>
    /// Excel's part: the stand-in Excel application with the add-in started in it as Office starts
    /// it, once a run; and, behind the licence, a session built as the session factory joins it.
    /// </summary>
    internal static class ExcelHost
    {
        /// <summary>
        /// Lazy runs Start at most once, on the first read of Ribbon, and in its default mode it
        /// does so thread-safely.
        /// </summary>
        private static readonly Lazy<IRibbonExtensibility> Started = new Lazy<IRibbonExtensibility>(Start);
        /// <summary>
        /// Both statics are set together on the first SessionAsync call and reused by every later
        /// book.
        /// </summary>
        private static SharedContextRegistry<SessionServiceContext> _sessions;
        private static ExcelAddinServiceContext _addinContext;

        /// <summary>
        /// One Application serves every workbook of the run, so ActiveWindow always belongs to the
        /// book opened most recently.
        /// </summary>
        public static Application App { get; } = new Application();

        public static IRibbonExtensibility Ribbon => Started.Value;

        private static IRibbonExtensibility Start()
        {
            // The add-in makes the user settings at its start; a test run may have made them already.
            typeof(UserSettingsRepository).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var host = new QvsServiceProvider();
            // ThisAddIn finds Excel through this provider, so the Application must be added before
            // Initialize.
            host.AddService(typeof(Application), App);
            IStartup addIn = new ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), host);
            // The order of steps is Initialize, then the ribbon request on the UI thread, then
            // FinishInitialization.
            addIn.Initialize();
            object ribbon = null;
            UiThread.Run(() => { ribbon = addIn.RequestService(typeof(IRibbonExtensibility).GUID); return Task.CompletedTask; });
            addIn.FinishInitialization();
            return (IRibbonExtensibility)ribbon;
        }

        /// <summary>A handle on the one session of the run (the registry keeps it alive).</summary>
        public static async Task<IContextHandle<SessionServiceContext>> SessionAsync(StandInServer server)
        {
            // Reading Ribbon starts the add-in before any session is built.
            _ = Ribbon;
            if (_sessions == null)
            {
                SessionSupport.EnsureAddInStarted();
                var serverData = SessionSupport.MakeServerData(OfficeAppType.Excel, server.QtsUrl, null, "qts");
                // Only the client, the strategy and the features are kept; the other tuple members
                // are discarded.
                var (client, strategy, _, features, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
                var connection = new ConnectionManager(strategy, new ServerStatusChangeMonitor(client), client, serverData);
                var configurations = new ConfigurationManager(connection, new QtsConfigurationNameValidator((QtsClient)client));
                _addinContext = new ExcelAddinServiceContext(new ExcelRibbonServiceContext(new QvsServiceProvider()));
                _sessions = new SharedContextRegistry<SessionServiceContext>();
                // The registry keeps the context under "run", so every handle returned below
                // refers to that same session.
                _sessions.RegisterContext("run", new SessionServiceContext(_addinContext.ServiceProvider, connection, configurations, features));
            }
            // The return value of TryGetHandle is ignored; the context was registered under "run"
            // above.
            _sessions.TryGetHandle("run", out var handle);
            return handle;
        }
    }

    /// <summary>
    /// A stand-in workbook with its workbook context, built as ExcelRibbonControllerFactory does,
    /// and its window services, joined as ExcelWindowServiceContext joins them, leaving out what
    /// Mono cannot construct (MainUserControlBase, the task pane, the screen controller) and the
    /// edit-mode publisher (user32).
    /// </summary>
    internal sealed class ExcelBook : IDisposable
    {
        /// <summary>
        /// Registered under the workbook's document id in a registry created for this book alone.
        /// </summary>
        private IContextHandle<ExcelWorkbookServiceContext> _handle;
        private IServiceProvider _windowServices;

        public Workbook Book { get; private set; }
        /// <summary>
        /// Window and Sheet read whatever is active at call time, so they point at this book only
        /// while it is the active workbook.
        /// </summary>
        public Window Window => (Window)ExcelHost.App.ActiveWindow;
        public Worksheet Sheet => (Worksheet)Window.ActiveSheet;
        public ExcelWorkbookServiceContext Context => _handle.Context;
        public NameBindingManager Names => Context.GetRequired<NameBindingManager>();

        public static async Task<ExcelBook> OpenAsync(StandInServer server, params string[][] rows)
        {
            // Cell indexes are 1-based, so rows[r][c] goes to row r+1 and column c+1; null entries
            // leave the cell empty.
            var book = ExcelHost.App.Workbooks.Add();
            var sheet = (Worksheet)book.Sheets[1];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != null) sheet.Cells[r + 1, c + 1].Value2 = rows[r][c];
            // Starting from Saved lets tests detect later edits through Saved.
            book.Saved = true;
            var result = new ExcelBook();
            await result.AttachAsync(server, book);
            return result;
        }

        public async Task AttachAsync(StandInServer server, Workbook book)
        {
            Book = book;
            // Reads the id from the custom properties, or makes one, so a saved and reopened file
            // keeps its id.
            var docId = DocumentId.GetOrMake(book.CustomDocumentProperties);
            var context = new ExcelWorkbookServiceContext(await ExcelHost.SessionAsync(server), Globals.Factory.GetVstoObject(book));
            _handle = new SharedContextRegistry<ExcelWorkbookServiceContext>().RegisterContext(docId, context);
            var builder = new ContextBuilder(context.ServiceProvider);
            // The window container gets the workbook handle, the window and that window's
            // triggering-window service as ready instances, and then the window services by type.
            builder.AddRequired(_handle);
            builder.AddRequired(Window);
            builder.AddRequired(context.GetRequired<ITriggeringWindowService>().GetFromContext(Window));
            builder.AddService<IRequirementTextReplacer, ExcelSelectionProvider>();
            builder.AddService<IRequirementSelectionProvider, ExcelSelectionProvider>();
            builder.AddService<IMarkingEraser, ExcelMarkingEraser>();
            // The object array is the single constructor argument, a one-element option list, so
            // SelectedCellsMarkingOption is option 0.
            builder.AddService<IMarkingOptionProvider, ExcelMarkingOptionProvider>(
                new object[] { new[] { context.ServiceProvider.CreateInstance<SelectedCellsMarkingOption>() } });
            builder.AddService<ITemplateService, ExcelTemplateService>();
            builder.AddService<TemplateAdder>();
            builder.AddService<IMarkingControl, ExcelMarkingControl>();
            builder.AddService<ISnapshotEnabledStateService, ExcelSnapshotEnabledStateService>();
            _windowServices = builder.Build();
        }

        public IServiceProvider Services => _windowServices;

        public T Get<T>() where T : class => _windowServices.GetRequired<T>();

        /// <summary>
        /// Addresses are resolved on the active sheet.
        /// </summary>
        public Range this[string address] => Sheet.Range[address];

        /// <summary>Selects the cells and marks them with the ribbon's first option.</summary>
        public void Mark(string address)
        {
            this[address].Select();
            // Marks through option 0, the selected-cell option registered in AttachAsync.
            Get<IMarkingOptionProvider>().MarkWithOption(0);
        }

        /// <summary>The window container releases the workbook context handle, as the window context does.</summary>
        public void Dispose()
        {
            ((IDisposable)_windowServices)?.Dispose();
            _windowServices = null;
            // Closes without saving, and only if the book is still open; a book the test has
            // already closed is left alone.
            foreach (Workbook open in ExcelHost.App.Workbooks)
                if (open == Book) Book.Close(false);
        }
    }
}
