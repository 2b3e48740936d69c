/*
 * Builds the objects an analysis needs against the test's server and exposes each for the tests.
 * StartAsync wires a client and strategy from SessionSupport into a ConnectionManager and
 * ConfigurationManager, puts a RequirementsModel over an in-memory Document, and layers QwlService
 * and AnalysisResultManager on top. It then adds one Mark per text. StartAsync must finish before
 * any other member is used, since until then every property but Doc is null. AnalyseAsync feeds
 * the model's included requirements to the three analyses. Dispose releases QwlService and then
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Common.Analysis;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.IdentityManagement;
using BrataTo.Tests.Session;

namespace BrataTo.Tests.Analysis
{
    /// <summary>
    /// What the document service context joins behind the licence: a document's requirements
    /// model, QwlService on the engine stand-in with the selected (built-in) configuration, and
    /// AnalysisResultManager.
    /// </summary>
    internal sealed class AnalysisSession : IDisposable
    {
        /// <summary>
        /// R1 and R3 share the "When the pump starts" clause and differ in the time bound, and R3
        /// adds a note; R2 has no condition clause and joins two statements with "and".
        /// </summary>
        public const string R1 = "When the pump starts, the controller shall open the valve within 5 ms.";
        public const string R2 = "The controller shall open the valve quickly and all errors are logged.";
        public const string R3 = "When the pump starts, the controller shall open the valve within 10 ms. Note: see the 5 ms case.";

        /// <summary>
        /// A requirement mark created inline whose requirement's SortPriority is set to the
        /// position given at construction.
        /// </summary>
        internal sealed class Mark : DocumentRequirement
        {
            public Mark(string id, long position) : base(id, inline: true) { Requirement.SortPriority = position; }
        }

        /// <summary>
        /// Has a fixed name and WORD report client, and returns null content for any id; Add passes
        /// the marks to the inherited NotifyContentAdded, which is how the model here learns of
        /// them.
        /// </summary>
        internal sealed class Document : QVSDocument
        {
            public override string DocumentName => "Spec.docx";
            public override string ReportClientName => "WORD";
            public override IRequirementContent GetRequirementContent(string contentId) => null;
            public void Add(params DocumentRequirement[] marks) => NotifyContentAdded(marks, false);
        }

        public ConnectionManager Connection { get; private set; }
        public ConfigurationManager Configurations { get; private set; }
        public Document Doc { get; } = new Document();
        public RequirementsModel<Mark> Model { get; private set; }
        public QwlService Qwl { get; private set; }
        public AnalysisResultManager Manager { get; private set; }

        public static async Task<AnalysisSession> StartAsync(StandInServer server, params string[] texts)
        {
            SessionSupport.EnsureAddInStarted();
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Word, server.QtsUrl, null, "qts");
            var (client, strategy, _, _, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            var session = new AnalysisSession();
            session.Connection = new ConnectionManager(strategy, new ServerStatusChangeMonitor(client), client, serverData);
            session.Configurations = new ConfigurationManager(session.Connection, new QtsConfigurationNameValidator((QtsClient)client));
            session.Model = new RequirementsModel<Mark>(session.Doc);
            session.Qwl = new QwlService(session.Model, null, session.Configurations);
            session.Manager = new AnalysisResultManager(session.Qwl);
            for (int i = 0; i < texts.Length; i++)
            {
                // Ids and positions follow the index: for three texts, index 0 gives "a" at 1 and
                // index 2 gives "c" at 3; past 26 texts the id runs on past 'z' into other
                // characters.
                var mark = new Mark(((char)('a' + i)).ToString(), i + 1);
                session.Doc.Add(mark);
                // The text is set on the requirement only after the mark has been added to the
                // document.
                mark.Requirement.FullText = texts[i];
            }
            return session;
        }

        /// <summary>
        /// Looks up a requirement by its letter id through the model and casts it back to Mark.
        /// </summary>
        public Mark this[string id] => (Mark)Model.GetRequirement(id);

        /// <summary>
        /// Filters through the IRequirementsModel interface on IncludeInAnalysis and unwraps each
        /// entry to its Requirement; this is the list AnalyseAsync hands to the worker.
        /// </summary>
        public List<Requirement> Included() =>
            ((IRequirementsModel)Model).GetRequirementsOfType(r => r.IncludeInAnalysis).Select(r => r.Requirement).ToList();

        /// <summary>
        /// The three runs of a full analysis, as AnalysisWindow starts them, and their results.
        /// </summary>
        public async Task<AnalysisResults> AnalyseAsync()
        {
            var worker = new AnalysisBackgroundWorker(Manager, Included(), Configurations.SelectedConfiguration);
            // The three runs go concurrently; if any throws, WhenAll rethrows and
            // GetAnalysisResults is never reached.
            await Task.WhenAll(worker.RunQualityAnalysisAsync(), worker.RunConsistencyAnalysisAsync(), worker.RunSimilarityAnalysisAsync());
            return worker.GetAnalysisResults();
        }

        /// <summary>Calls an internal static member of 012 (the tests see only its public API).</summary>
        public static object CallInternal(Type type, string method, params object[] args)
        {
            try
            {
                // Finds public or non-public static methods; if no method has that name GetMethod
                // returns null and the Invoke call throws NullReferenceException.
                return type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the called method's own exception so tests can assert on its type
                // rather than on the reflection wrapper.
                throw ex.InnerException;
            }
        }

        public void Dispose()
        {
            // QwlService is disposed before the connection that the configurations it uses were
            // built on.
            Qwl.Dispose();
            Connection.Dispose();
        }
    }
}
