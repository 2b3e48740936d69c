/*
 * Keeps an external analysis pipeline (DocPipeline) in step with the requirements model and runs
 * analyses and reports on it. Add, update and remove events become JSON commands keyed by each
 * requirement's AnalysisId. A change of the selected configuration rebuilds the pipeline and
 * replays every requirement into it. The four analyses run on background threads, read JSON
 * streams and then swap the pipeline's GUID strings for the model's own ids. Report writes the
 * pipeline's HTML and either moves it to the output or prints it to PDF in the default browser,
 * which is found through the registry. Dispose unsubscribes and releases the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Microsoft.Win32;
using SELDENO.QwlAnalyzer;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Similarity;
using BrataTo.Analysis.Terms;
using BrataTo.Analysis.Units;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Events;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace BrataTo.Common.Analysis
{
    public class QwlService : IDisposable
    {
        /// <summary>
        /// Used only to log registry lookups that fail in GetRegKeyFromPath.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(QwlService));

        /// <summary>
        /// Serialization options to use for the pipeline commands and results
        /// </summary>
        private static readonly JsonSerializerOptions SERIALIZER_OPTIONS = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        private readonly IRequirementsModel _requirementsModel;
        private readonly ConfigurationManager _configurationManager;
        /// <summary>
        /// Replaced on every configuration change and set to null by Dispose, so it is valid only
        /// while _disposed is false.
        /// </summary>
        private DocPipeline _pipeline;
        /// <summary>
        /// WithPipeline, OnConfigurationChanged and Dispose each hold this lock, so a background
        /// analysis never sees a pipeline that is being swapped or disposed.
        /// </summary>
        private readonly object _pipelineLock = new();
        private bool _disposed;


        /// <summary>
        /// Subscribes to model and configuration events before building the first pipeline. Then it
        /// sends all current requirements, which needs _pipeline to exist already.
        /// </summary>
        public QwlService(IRequirementsModel requirementsModel, MainRibbon mainRibbon,
            ConfigurationManager configurationManager)
        {
            _requirementsModel = requirementsModel ?? throw new NullReferenceException(nameof(requirementsModel));
            _configurationManager =
                configurationManager ?? throw new NullReferenceException(nameof(configurationManager));

            _requirementsModel.Added += OnRequirementAdded;
            _requirementsModel.Removed += OnRequirementRemoved;
            _requirementsModel.Updated += OnRequirementUpdated;
            _configurationManager.OnSelectedConfigurationChanged += OnConfigurationChanged;

            string cfg = PreProcessConfig(_configurationManager.SelectedConfiguration);
            _pipeline = new DocPipeline(cfg, IOMode.Utf8, AnalysisFeatures());

            PushExistingRequirements();
        }

        private string PreProcessConfig(BrataToConfiguration cfg)
        {
            // The pipeline gets the configuration as a string: first the id rule below is applied,
            // then MigrateConfiguration is run on the serialized ConfigData.
            return ConfigurationUtil.MigrateConfiguration(SetConfigIdIfModifiedCopy(cfg).ConfigData.ToString())
                .ToString();
        }

        private BrataToConfiguration SetConfigIdIfModifiedCopy(BrataToConfiguration config)
        {
            // A modified copy is sent with configurationId "-1". Any other configuration is passed
            // on unchanged.
            if (config.IsModifiedCopy)
            {
                var modifiedCopy = config.CreateModified();
                modifiedCopy.ConfigData["configurationId"] = "-1";
                return modifiedCopy;
            }

            return config;
        }

        private SELDENO.QwlAnalyzer.Features AnalysisFeatures()
        {
            // The EARS template analysis is asked for only when the system setting enables it.
            if (SystemSettings.Default.EarsEnabled == false) return SELDENO.QwlAnalyzer.Features.None;
            return SELDENO.QwlAnalyzer.Features.EarsTemplates;
        }


        /// <summary>
        /// An update sends the same kind of command as an add: each affected requirement's full
        /// content, or null if it is excluded from analysis.
        /// </summary>
        private void OnRequirementUpdated(object sender, DocumentRequirementEventArgs e)
        {
            ThrowExceptionIfDisposed();
            string req = CreateUpdateRequirementsCommand(e.DocumentRequirements);
            _pipeline.ExecuteCmds(req);
        }

        /// <summary>
        /// A removal sends each affected AnalysisId mapped to null.
        /// </summary>
        private void OnRequirementRemoved(object sender, DocumentRequirementEventArgs e)
        {
            ThrowExceptionIfDisposed();
            string req = CreateDeleteRequirementsCommand(e.DocumentRequirements);
            _pipeline.ExecuteCmds(req);
        }

        private void OnRequirementAdded(object sender, DocumentRequirementEventArgs e)
        {
            ThrowExceptionIfDisposed();
            string req = CreateUpdateRequirementsCommand(e.DocumentRequirements);
            _pipeline.ExecuteCmds(req);
        }

        private void OnConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            ThrowExceptionIfDisposed();
            string cfg = PreProcessConfig(e.Configuration);

            // The current pipeline is replaced as a whole, once no background call is using it.
            // All requirements are then pushed again so the new pipeline holds the document's
            // current set.
            lock (_pipelineLock)
            {
                // The old pipeline is disposed before its replacement is built. The replay below
                // is needed because the new pipeline starts with no requirements.
                _pipeline?.Dispose();
                _pipeline = new DocPipeline(cfg, IOMode.Utf8, AnalysisFeatures());
                PushExistingRequirements();
            }
        }

        private void PushExistingRequirements()
        {
            IReadOnlyList<DocumentRequirement> docReqs = _requirementsModel.GetAllRequirements();
            // An empty model sends no command at all, not an empty JSON object.
            if (docReqs.Count == 0) return;
            string cmd = CreateUpdateRequirementsCommand(docReqs);
            _pipeline.ExecuteCmds(cmd);
        }

        private static string CreateUpdateRequirementsCommand(
            IEnumerable<DocumentRequirement> documentRequirements)
        {
            // Makes one JSON object with one entry per requirement, keyed by AnalysisId.
            // ToDictionary throws ArgumentException if two requirements share an AnalysisId. The
            // naming policy camel-cases CommandContent's properties, for example "sortPriority".
            return JsonSerializer.Serialize(
                documentRequirements.ToDictionary(_keySelector, _updateElementSelector),
                SERIALIZER_OPTIONS);
        }

        private static string CreateDeleteRequirementsCommand(
            IEnumerable<DocumentRequirement> documentRequirements)
        {
            return JsonSerializer.Serialize(
                documentRequirements.ToDictionary(_keySelector, _deleteElementSelector),
                SERIALIZER_OPTIONS);
        }

        public async Task<QualityAnalysisResult> QualityAnalysisAsync(CancellationToken cancellationToken)
        {
            ThrowExceptionIfDisposed();
            // The token is passed only to Task.Run, so it can stop the work only before it starts.
            // A pipeline call that is already running continues to the end.
            QualityAnalysisResult result = await Task.Run(() =>
            {
                using Stream stream = WithPipeline(pipeline => pipeline.QualityAnalysisStream());
                return JsonSerializer.Deserialize<QualityAnalysisResult>(
                    stream, SERIALIZER_OPTIONS);
            }, cancellationToken);

            // Results come keyed by AnalysisId. The matching model requirement is attached to each
            // one so callers don't have to look it up.
            foreach (KeyValuePair<Guid, AnalyzedRequirement> kvp in result.Requirements)
            {
                kvp.Value.Requirement = _requirementsModel.GetRequirementByGuid(kvp.Key);
            }

            return result;
        }

        public async Task<List<RequirementsPairSimilarity>> SimilarityAnalysisAsync()
        {
            ThrowExceptionIfDisposed();
            List<RequirementsPairSimilarity> res = await Task.Run(() =>
            {
                using Stream stream = WithPipeline(pipeline => pipeline.SimilarityAnalysisStream());
                return JsonSerializer.Deserialize<List<RequirementsPairSimilarity>>(
                    stream, SERIALIZER_OPTIONS);
            });
            // Each pair's ids arrive as GUID strings and are replaced with OfficeId. Guid.Parse
            // throws FormatException on anything else.
            foreach (RequirementsPairSimilarity simResult in res)
            {
                string firstReqId = simResult.FirstRequirementId;
                string secondReqId = simResult.SecondRequirementId;

                simResult.FirstRequirementId =
                    _requirementsModel.GetRequirementByGuid(Guid.Parse(firstReqId)).OfficeId;
                simResult.SecondRequirementId =
                    _requirementsModel.GetRequirementByGuid(Guid.Parse(secondReqId)).OfficeId;
            }

            return res;
        }

        public async Task<List<FoundUnit>> UnitAnalysisAsync()
        {
            ThrowExceptionIfDisposed();
            UnitAnalysisResult res = await Task.Run(() =>
            {
                using Stream stream = WithPipeline(pipeline => pipeline.UnitAnalysisStream());
                return JsonSerializer.Deserialize<UnitAnalysisResult>(
                    stream, SERIALIZER_OPTIONS);
            });
            var units = res.FoundUnits;
            foreach (FoundUnit unit in units)
            {
                foreach (RequirementUnitMatch reqUnitMatch in unit.RequirementUnitMatches)
                {
                    // Each unit match gets both OfficeId and DisplayId from the requirement that
                    // its GUID string resolves to.
                    Requirement req = _requirementsModel.GetRequirementByGuid(Guid.Parse(reqUnitMatch.RequirementId));
                    reqUnitMatch.OfficeId = req.OfficeId;
                    reqUnitMatch.DisplayId = req.DisplayId;
                }
            }

            return units;
        }

        public async Task<List<Term>> TermAnalysisAsync()
        {
            ThrowExceptionIfDisposed();

            TermAnalysisResult res = await Task.Run(() =>
            {
                using Stream stream = WithPipeline(pipeline => pipeline.TermAnalysisStream());
                return JsonSerializer.Deserialize<TermAnalysisResult>(
                    stream, SERIALIZER_OPTIONS);
            });
            var terms = res.FoundTerms;
            foreach (Term term in terms)
            {
                // The keys are copied to a list first because a Dictionary can't be changed while
                // it is being enumerated. Add throws if an office id is already a key, for example
                // when two GUIDs map to the same OfficeId.
                List<string> oldKeys = term.PhraseInstancesPerRequirement.Keys.ToList();
                foreach (string requirementId in oldKeys)
                {
                    string officeId = _requirementsModel.GetRequirementByGuid(Guid.Parse(requirementId)).OfficeId;
                    var oldVal = term.PhraseInstancesPerRequirement[requirementId];
                    term.PhraseInstancesPerRequirement.Add(officeId, oldVal);
                }

                // Old GUID keys are removed only after all office-id keys have been added, so the
                // loop never reads a key it has already removed.
                foreach (string requirementId in oldKeys)
                {
                    term.PhraseInstancesPerRequirement.Remove(requirementId);
                }

                // Phrase instances carry their own requirement id, which is mapped the same way so
                // it matches the new dictionary keys.
                foreach (PhraseInstance phraseInstance in term.PhraseInstances)
                {
                    string requirementId = phraseInstance.RequirementId;
                    string officeId = _requirementsModel.GetRequirementByGuid(Guid.Parse(requirementId)).OfficeId;
                    phraseInstance.RequirementId = officeId;
                }
            }

            return terms;
        }

        /// <summary>
        /// The HTML is always written to htmlTempFilePath first. A PDF is printed from that file,
        /// and an HTML output is made by moving the file. UnsupportedBrowserException reaches the
        /// caller unchanged. Every other failure, including a non-HTML extension on the HTML path,
        /// is wrapped in PdfGenerationException.
        /// </summary>
        public async Task Report(string htmlTempFilePath, string outputFilePath, string metaData,
            int numAnalyzedReqs, bool saveAsPdf)
        {
            ThrowExceptionIfDisposed();
            try
            {
                await Task.Run(async () =>
                {
                    string previewHtml =
                        WithPipeline(pipeline => pipeline.Report(metaData));
                    File.WriteAllText(htmlTempFilePath, previewHtml);
                    if (saveAsPdf)
                    {
                        FileInfo browserPath = new FileInfo(GetDefaultBrowserPath());
                        // Only the executable file name of the default browser is checked against
                        // the supported list.
                        if (!SupportedBrowsersUtil.IsBrowserSupported(Path.GetFileName(browserPath.FullName)))
                        {
                            throw new UnsupportedBrowserException("PDF generation not supported in Firefox");
                        }

                        LaunchOptions options = new()
                        {
                            Headless = true,
                            ExecutablePath = browserPath.ToString()
                        };
                        using var browser = await Puppeteer.LaunchAsync(options);

                        using var page = await browser.NewPageAsync();
                        // One minute, plus one minute per thousand requirements rounded by
                        // Math.Round (to even on halves). For example, 400 gives 60000 ms, 1500
                        // and 2500 both round to 2 and give 180000 ms, and 3700 gives 300000 ms.
                        int timeout = 60000 + (int)Math.Round(numAnalyzedReqs / 1000.0) * 60000;
                        await page.GoToAsync(new Uri(htmlTempFilePath).AbsoluteUri);
                        // Printing waits until the page's script sets window.pagedPreviewComplete.
                        // If the timeout passes first, the wait throws and becomes a
                        // PdfGenerationException.
                        await page.WaitForExpressionAsync("window.pagedPreviewComplete",
                            new WaitForFunctionOptions { Timeout = timeout });
                        await page.PdfAsync(outputFilePath);
                    }
                    else
                    {
                        if (string.Equals(Path.GetExtension(outputFilePath), ".html", StringComparison.OrdinalIgnoreCase))
                        {
                            // File.Move throws if the destination exists, so any earlier output is
                            // deleted first. File.Delete does not throw when the file is missing.
                            File.Delete(outputFilePath);
                            File.Move(htmlTempFilePath, outputFilePath);
                        }
                        else
                        {
                            throw new Exception("Unexpected file extension");
                        }
                    }
                });
            }
            catch (UnsupportedBrowserException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PdfGenerationException("Pdf Generation Failed", ex);
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            // Public entry points call this without the lock. WithPipeline checks again inside the
            // lock.
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        /// <summary>
        /// Runs a call on the current pipeline from a background thread. A configuration change
        /// or Dispose waits until the call has returned, and a call that starts after Dispose
        /// throws ObjectDisposedException.
        /// </summary>
        private T WithPipeline<T>(Func<DocPipeline, T> call)
        {
            lock (_pipelineLock)
            {
                // Dispose sets _disposed under the same lock, so when this check passes, _pipeline
                // has not been disposed yet.
                ThrowExceptionIfDisposed();
                return call(_pipeline);
            }
        }

        public static string QwlVersion()
        {
            // Reports the file version of the assembly that holds DocPipeline.
            return FileVersionInfo.GetVersionInfo(typeof(DocPipeline).Assembly.Location).FileVersion;
        }

        public void Dispose()
        {
            // A second call returns at once.
            if (_disposed)
            {
                return;
            }

            // Unsubscribing comes first, so no new model or configuration events reach the
            // pipeline while it is being released.
            _requirementsModel.Added -= OnRequirementAdded;
            _requirementsModel.Removed -= OnRequirementRemoved;
            _requirementsModel.Updated -= OnRequirementUpdated;
            _configurationManager.OnSelectedConfigurationChanged -= OnConfigurationChanged;
            // Taking the lock waits for a running WithPipeline call or configuration swap to
            // finish before the pipeline is disposed.
            lock (_pipelineLock)
            {
                _pipeline?.Dispose();
                _pipeline = null;
                _disposed = true;
            }
        }

        public class PdfReportArgs
        {
            public string Header;
            public string Footer;
            public string Body;
            public string MarginTop;
            public string MarginBottom;
            public string MarginLeft;
            public string MarginRight;
            public bool PrintBackground;
            public bool DisplayHeaderFooter;
        }
        
        #region Report Delegates

        /// <summary>
        /// All commands are keyed by AnalysisId, and the analysis results use the same id as their
        /// GUID.
        /// </summary>
        private static Func<DocumentRequirement, Guid> _keySelector = r => r.AnalysisId;

        /// <summary>
        /// A requirement excluded from analysis maps to null, so its entry reads like a delete. An
        /// empty DisplayId is sent as null, not as "".
        /// </summary>
        private static Func<DocumentRequirement, CommandContent> _updateElementSelector = r =>
            !r.IncludeInAnalysis ? null : new CommandContent
            {
                DisplayId = string.IsNullOrEmpty(r.Requirement.DisplayId) ? null : r.Requirement.DisplayId,
                Text = r.Requirement.FullText,
                SortPriority = r.Requirement.SortPriority
            };

        /// <summary>
        /// The value null for a key is what marks the requirement for removal in the pipeline.
        /// </summary>
        private static Func<DocumentRequirement, CommandContent> _deleteElementSelector = _ => null;

        /// <summary>
        /// Sent with camelCase names: displayId, text and sortPriority.
        /// </summary>
        public class CommandContent
        {
            public string DisplayId { get; set; }
            public string Text { get; set; }
            public long SortPriority { get; set; }
        }

        #endregion

        #region Pdf Report Methods

        /// <summary>
        /// Reads the http ProgId from UserChoice, opens that ProgId's shell\open\command under
        /// HKEY_CLASSES_ROOT, and turns its default value into an executable path. For example,
        /// "C:\Apps\Browser.exe" --arg "%1" becomes c:\apps\browser.exe --arg %1 after lowercasing
        /// and quote removal, then c:\apps\browser.exe after the cut at the last ".exe".
        /// </summary>
        internal static string GetDefaultBrowserPath()
        {
            using var pathKey = GetDefaultBrowserPathKey();
            if (pathKey == null)
                throw new Exception("Unable to find http user choice registry key");

            string commandPath = pathKey.GetValue("ProgId")?.ToString() + @"\shell\open\command";
            using var key = Registry.ClassesRoot.OpenSubKey(commandPath);
            if (key == null)
                throw new Exception("Unable to find default browser registry key");

            // Lowercasing lets the ".exe" checks below match regardless of case, and removing
            // quotes strips the quoting around paths that contain spaces.
            string path = key.GetValue(null).ToString().ToLower().Replace("\"", "");
            if (!path.EndsWith(".exe"))
                path = path.Substring(0, path.LastIndexOf(".exe", StringComparison.Ordinal) + ".exe".Length);

            return path;
        }

        internal static RegistryKey GetDefaultBrowserPathKey()
        {
            // The machine-wide choice is tried first. The current user's choice is used only when
            // the machine key can't be opened.
            return GetRegKeyFromPath(
                       @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice",
                       Registry.LocalMachine) ??
                   GetRegKeyFromPath(
                       @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice",
                       Registry.CurrentUser);
        }

        /// <summary>
        /// Returns null both when the key doesn't exist and when opening it throws. In the second
        /// case only a debug message is logged, so callers must handle null.
        /// </summary>
        internal static RegistryKey GetRegKeyFromPath(string path, RegistryKey hive)
        {
            RegistryKey key = null;
            try
            {
                key = hive.OpenSubKey(path, false);
            }
            catch (Exception e)
            {
                _logger.DebugFormat("Unable to find key at provided commandPath: {0}", e);
            }

            return key;
        }

        #endregion

        /// <summary>
        /// Report's wrapper for any failure other than an unsupported browser. The original error
        /// is kept as InnerException.
        /// </summary>
        public class PdfGenerationException : Exception
        {
            public PdfGenerationException(string message) : base(message)
            {
            }

            public PdfGenerationException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Thrown when the default browser is not on the supported list, and rethrown by Report
        /// without wrapping.
        /// </summary>
        public class UnsupportedBrowserException : Exception
        {
            public UnsupportedBrowserException(string message) : base(message)
            {
            }

            public UnsupportedBrowserException(string message, Exception inner) : base(message, inner)
            {
            }
        }
    }
}
