/*
 * Runs three analyses (quality, consistency, similarity) against one shared AnalysisResultManager,
 * and gives each analysis its own cancellation source and progress status. Each Run method sets
 * its status to Analyzing. It ends on Complete, on Canceled for an OperationCanceledException, or
 * on Unsuccessful for any other exception, and rethrows in both failure cases so the caller still
 * sees the error. A cancellation source exists only while its run is in progress, so the Cancel
 * methods can stop only a run that is live. GetAnalysisResults copies the statuses and
 * configuration details onto the manager's result object and hands it back.
 */
using BrataTo.Analysis;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Runs and cancels the quality, consistency and similarity analyses and tracks their progress status
    /// </summary>
    public sealed class AnalysisBackgroundWorker : IDisposable
    {
        /// <summary>
        /// Shared by all three runs; each run writes its output into this manager, and
        /// GetAnalysisResults reads from it.
        /// </summary>
        private readonly AnalysisResultManager _analysisResultMgr;
        private readonly List<Requirement> _requirementsToAnalyze;
        private readonly BrataToConfiguration _configuration;

        /// <summary>
        /// Each of these is non-null only while its run is in progress: it is set by the using
        /// block and cleared in finally.
        /// </summary>
        private CancellationTokenSource _qualityCancelSource;
        private CancellationTokenSource _consistencyCancelSource;
        private CancellationTokenSource _similarityCancelSource;

        /// <summary>
        /// These hold the enum's default value until the matching Run method is called.
        /// </summary>
        private ProgressStatus _qualityProgressStatus;
        private ProgressStatus _consistencyProgressStatus;
        private ProgressStatus _similarityProgressStatus;

        public AnalysisBackgroundWorker(AnalysisResultManager analysisResultMgr, List<Requirement> requirements, BrataToConfiguration configuration)
        {
            _configuration = configuration;
            _analysisResultMgr = analysisResultMgr;
            _requirementsToAnalyze = requirements;
        }

        public AnalysisResults GetAnalysisResults()
        {
            var results = _analysisResultMgr.AnalysisResults;
            results.ConfigName = _configuration.ConfigurationDisplayName;
            results.QualityProgressStatus = _qualityProgressStatus;
            results.ConsistencyProgressStatus = _consistencyProgressStatus;
            results.SimilarityProgressStatus = _similarityProgressStatus;
            // Copied into a new list, so later changes to the configuration's prefix list do not
            // change the set recorded with these results.
            results.ExclusionPrefixesUsed = new List<string>(_configuration.ExclusionPrefixes);
            results.AnalysisConfig = _configuration;

            _analysisResultMgr.SetRequirementTerms();

            return results;
        }
        public async Task RunQualityAnalysisAsync()
        {
            _qualityProgressStatus = ProgressStatus.Analyzing;
            try
            {
                // The field is assigned here so that CancelAnalysisOfType can reach this source
                // while the await is pending; the source is disposed when the block exits, before
                // finally clears the field.
                using (_qualityCancelSource = new CancellationTokenSource())
                {
                    CancellationToken cancellationToken = _qualityCancelSource.Token;

                    await _analysisResultMgr.AnalyzeRequirementsAsync(_requirementsToAnalyze, _configuration, cancellationToken);
                }
                // The analysis time is stamped only when the run succeeds; a canceled or failed
                // run leaves the earlier value in place.
                _analysisResultMgr.AnalysisResults.TimeOfAnalysis = DateTime.Now;
                _qualityProgressStatus = ProgressStatus.Complete;
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token surfaces as OperationCanceledException, and
                // TaskCanceledException derives from it, so both arrive here.
                _qualityProgressStatus = ProgressStatus.Canceled;
                throw;
            }
            catch
            {
                _qualityProgressStatus = ProgressStatus.Unsuccessful;
                throw;
            }
            finally
            {
                // Clearing the field makes later Cancel calls do nothing; calling Cancel on a
                // disposed CancellationTokenSource would throw ObjectDisposedException.
                _qualityCancelSource = null;
            }
        }

        public async Task RunConsistencyAnalysisAsync()
        {
            _consistencyProgressStatus = ProgressStatus.Analyzing;
            try
            {
                using (_consistencyCancelSource = new CancellationTokenSource())
                {
                    CancellationToken cancellationToken = _consistencyCancelSource.Token;

                    
                    // Units are extracted before terms, off the caller's thread. Because the token
                    // is also passed to Task.Run, a cancel that arrives before the work starts
                    // skips it entirely.
                    await Task.Run(async () =>
                    {
                        await _analysisResultMgr.ExtractUnitsAsync(cancellationToken);
                        await _analysisResultMgr.ExtractTermsAsync(cancellationToken);
                    },
                    cancellationToken);
                }
                _consistencyProgressStatus = ProgressStatus.Complete;
            }
            catch (OperationCanceledException)
            {
                _consistencyProgressStatus = ProgressStatus.Canceled;
                throw;
            }
            catch
            {
                _consistencyProgressStatus = ProgressStatus.Unsuccessful;
                throw;
            }
            finally
            {
                _consistencyCancelSource = null;
            }
        }

        public async Task RunSimilarityAnalysisAsync()
        {
            _similarityProgressStatus = ProgressStatus.Analyzing;

            try
            {
                // A similarity needs at least two requirements. With zero or one, the old
                // similarities are cleared instead, and the status still becomes Complete.
                if (_requirementsToAnalyze.Count > 1)
                {
                    using (_similarityCancelSource = new CancellationTokenSource())
                    {
                        CancellationToken cancellationToken = _similarityCancelSource.Token;
                        // With ConfigureAwait(false), the status update after this await may run
                        // on a thread-pool thread rather than the caller's context.
                        await Task.Run(() => _analysisResultMgr.CalculateSimilaritiesAsync(_requirementsToAnalyze, _configuration, cancellationToken), cancellationToken)
                             .ConfigureAwait(false);
                    }
                }
                else
                {
                    _analysisResultMgr.ClearSimilarities();
                }
                _similarityProgressStatus = ProgressStatus.Complete;
            }
            catch (OperationCanceledException)
            {
                _similarityProgressStatus = ProgressStatus.Canceled;
                throw;
            }
            catch
            {
                _similarityProgressStatus = ProgressStatus.Unsuccessful;
                throw;
            }
            finally
            {
                _similarityCancelSource = null;
            }
        }

        /// <summary>
        /// Only runs in progress hold a non-null source, so finished or never-started analyses are
        /// skipped.
        /// </summary>
        public void Cancel()
        {
            CancelAnalysisOfType(AnalysisType.Quality);
            CancelAnalysisOfType(AnalysisType.Consistency);
            CancelAnalysisOfType(AnalysisType.Similarity);
        }

        public void CancelAnalysisOfType(AnalysisType analysisType)
        {
            switch (analysisType)
            {
                case AnalysisType.Quality:
                    _qualityCancelSource?.Cancel();
                    break;
                case AnalysisType.Consistency:
                    _consistencyCancelSource?.Cancel();
                    break;
                case AnalysisType.Similarity:
                    _similarityCancelSource?.Cancel();
                    break;
                default:
                    break;
            }
        }
        private bool disposedValue;

        /// <summary>
        /// Disposes only the sources still held, which belong to runs in progress; it does not call
        /// Cancel on them first.
        /// </summary>
        public void Dispose()
        {
            if (!disposedValue)
            {
                _qualityCancelSource?.Dispose();
                _consistencyCancelSource?.Dispose();
                _similarityCancelSource?.Dispose();
                disposedValue = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
