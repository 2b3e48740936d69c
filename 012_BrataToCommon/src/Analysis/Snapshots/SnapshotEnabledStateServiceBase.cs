/*
 * Decides whether a snapshot of the current analysis may be created, and explains why when it may
 * not. The server must support snapshots, the selected configuration must not be a modified copy,
 * the document must be saved, and no caller may have marked the analysis stale. CanCreateSnapshot
 * gives the yes/no answer, and GetSnapshotInfoMessage turns the failing conditions into one user
 * message.
 */
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Utils;
using BrataTo.IdentityManagement;
using System;

namespace BrataTo.Common.Analysis.Snapshots
{
    public class SnapshotEnabledStateServiceBase : ISnapshotEnabledStateService
    {
        protected readonly ConfigurationManager _configurationManager;
        protected readonly IDocumentSaveStateService _documentsaveStateService;

        protected bool _wasDocSavedAtAnalysisTime;
        protected ServerFeatures _serverFeatures;
        /// <summary>
        /// Written only through IsAnalysisStale, which has no getter, and false until a caller sets
        /// it.
        /// </summary>
        private bool isAnalysisStale = false;

        public bool IsAnalysisStale { set => isAnalysisStale = value; }
        public SnapshotEnabledStateServiceBase(
            ConnectionManager connectionManager,
            ConfigurationManager configurationManager,
            IDocumentSaveStateService requirementsSaveStateService,
            ServerFeatures serverFeatures)
        {
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _documentsaveStateService = requirementsSaveStateService ?? throw new ArgumentNullException(nameof(requirementsSaveStateService));
            _serverFeatures = serverFeatures ?? throw new ArgumentNullException(nameof(serverFeatures));
        }

        /// <summary>
        /// True only when all four conditions hold, and evaluation stops at the first one that
        /// fails. The base version tests the same conditions as GetSnapshotDisabledReason, so
        /// whenever this is true the reason there is None.
        /// </summary>
        public  virtual bool CanCreateSnapshot()
        {
            return _serverFeatures.IsFeatureSupported(ServerFeature.Snapshots) 
                && !_configurationManager.SelectedConfiguration.IsModifiedCopy
                && _documentsaveStateService.IsDocumentSaved()
                && !isAnalysisStale;
        }

        /// <summary>
        /// Collects every failing condition as a flag. Missing server support returns at once, so
        /// NotSupported never appears together with another flag.
        /// </summary>
        protected SnapshotDisabledReason GetSnapshotDisabledReason()
        {
            SnapshotDisabledReason reasons = SnapshotDisabledReason.None;

            if (!_serverFeatures.IsFeatureSupported(ServerFeature.Snapshots))
            {
                reasons |= SnapshotDisabledReason.NotSupported;
                return reasons;
            } 
            if (_configurationManager.SelectedConfiguration.IsModifiedCopy)
            {
                reasons |= SnapshotDisabledReason.ConfigurationModified;
            }
            if (!_documentsaveStateService.IsDocumentSaved())
            {
                reasons |= SnapshotDisabledReason.DocUnsaved;
            }
            if (isAnalysisStale)
            {
                reasons |= SnapshotDisabledReason.StaleAnalysis;
            }

            return reasons;
        }

        /// <summary>
        /// Each value is a distinct bit so reasons combine, e.g. ConfigurationModified | DocUnsaved
        /// gives 6.
        /// </summary>
        [Flags]
        protected enum SnapshotDisabledReason
        {
            None = 0,
            NotSupported = 1,
            ConfigurationModified = 2,
            DocUnsaved = 4,
            StaleAnalysis = 8,
        }

        public virtual string GetSnapshotInfoMessage()
        {
            var reason = GetSnapshotDisabledReason();

            // Matches the exact flag combination, so only the listed sets get their own text. Any
            // other mix, such as DocUnsaved | StaleAnalysis (12), gets the default message.
            switch (reason)
            {
                case SnapshotDisabledReason.NotSupported:
                    return "Snapshots capture analysis results and help you track progression over time in a timeline. This feature is only available to SydaDex customers.";
                case SnapshotDisabledReason.ConfigurationModified | SnapshotDisabledReason.DocUnsaved:
                    return "You have unsaved configuration changes and unsaved document changes. Please save them and reanalyze to enable snapshots.";
                case SnapshotDisabledReason.ConfigurationModified:
                    return "You have unsaved configuration changes. Please save them and reanalyze to enable snapshots.";
                case SnapshotDisabledReason.DocUnsaved:
                    return "This analysis includes unsaved document changes. Please save the document and reanalyze to enable snapshots.";
                case SnapshotDisabledReason.StaleAnalysis:
                    return "One or more requirements have been removed. Please reanalyze to enable snapshots.";
                // None means every condition passed, so the user is invited to save to Timeline.
                case SnapshotDisabledReason.None:
                    return "Save this analysis to Timeline for easy tracking.";
                default:
                    return "Snapshots are currently unavailable.";
            }
        }
    }
}
