using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrataTo.Common.Telemetry.Cloud
{
    /// <summary>
    /// Buffers event payloads and sends them through the post delegate on a cadence
    /// (on dispose, every <see cref="DEFAULT_FLUSH_INTERVAL"/>, or when a batch is
    /// full). Failed sends remain queued for the next flush.
    /// </summary>
    public sealed class CloudTelemetryEventBatcher : IDisposable
    {
        /// <summary>
        /// Name of the marker event that confirms this instance reached a flush.
        /// </summary>
        public const string SentinelEventName = "telemetrySentinel";

        /// <summary>
        /// Timer period used when the constructor receives no interval; the first tick also comes
        /// after one interval.
        /// </summary>
        private static readonly TimeSpan DEFAULT_FLUSH_INTERVAL = TimeSpan.FromSeconds(60);

        /// <summary>Max wait for the best-effort final flush when the batcher is disposed.</summary>
        private static readonly TimeSpan DISPOSE_FLUSH_TIMEOUT = TimeSpan.FromSeconds(2);

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CloudTelemetryEventBatcher));

        private const int DEFAULT_BATCH_SIZE = 20;
        private const int DEFAULT_MAX_QUEUE = 500;

        /// <summary>Payload property key for the per-process document identifier.</summary>
        private const string DocumentIdKey = "documentId";

        private readonly object _lock = new object();
        private readonly Queue<TelemetryPayload> _queue = new Queue<TelemetryPayload>();
        private readonly Func<TelemetryPayload, Task> _postAsync;
        private readonly int _batchSize;
        private readonly int _maxQueue;
        private readonly Timer _flushTimer;
        private readonly string _documentId;
        private int _flushing;
        private bool _disposed;

        public CloudTelemetryEventBatcher(
            Func<TelemetryPayload, Task> postAsync,
            int batchSize = DEFAULT_BATCH_SIZE,
            TimeSpan? flushInterval = null,
            int maxQueue = DEFAULT_MAX_QUEUE,
            string documentId = null)
        {
            _postAsync = postAsync ?? throw new ArgumentNullException(nameof(postAsync));
            _batchSize = batchSize;
            _maxQueue = maxQueue;
            _documentId = documentId;

            TimeSpan interval = flushInterval ?? DEFAULT_FLUSH_INTERVAL;
            // Timer callbacks run on thread-pool threads, and TryStartFlush hands the work to
            // Task.Run.
            _flushTimer = new Timer(
                _ => TryStartFlush(),
                null,
                interval,
                interval);
        }

        public void Enqueue(string eventName, IDictionary<string, string> properties)
        {
            bool shouldFlush;
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                // The caller's dictionary is copied so adding the document id never changes it; a
                // null properties argument throws here.
                var merged = new Dictionary<string, string>(properties);
                if (!string.IsNullOrEmpty(_documentId))
                {
                    merged[DocumentIdKey] = _documentId;
                }

                _queue.Enqueue(
                    new TelemetryPayload
                    {
                        EventName = eventName,
                        Timestamp = DateTimeOffset.UtcNow,
                        LogLevel = "Info",
                        Properties = merged
                    });

                // When full, the oldest events are dropped first; e.g. with maxQueue 500, the
                // 501st enqueue discards the front item.
                while (_queue.Count > _maxQueue)
                {
                    _queue.Dequeue();
                }

                // Flushing starts outside the lock so FlushAsync can take the lock itself without
                // nesting.
                shouldFlush = _queue.Count >= _batchSize;
            }

            if (shouldFlush)
            {
                TryStartFlush();
            }
        }

        /// <summary>
        /// End-to-end path check: enqueues a <see cref="SentinelEventName"/> event
        /// (scope and current session identifiers) for the next flush.
        /// </summary>
        public void EnqueueSentinel(string scope)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                ["scope"] = scope ?? string.Empty
            };
            BrataTo.Telemetry.TelemetryManager.AddCurrentSessionIdentifiers(properties);
            Enqueue(SentinelEventName, properties);
        }

        /// <summary>
        /// Sends queued payloads one at a time, preserving FIFO order and the first
        /// failure boundary. Successfully sent payloads are removed; failures and unsent
        /// payloads are re-queued. Concurrent callers coalesce into a single in-flight flush.
        /// </summary>
        public async Task FlushAsync()
        {
            // Only one flush runs at a time; a call made while another is in flight returns right
            // away instead of waiting for it.
            if (Interlocked.CompareExchange(ref _flushing, 1, 0) != 0)
            {
                return;
            }

            try
            {
                Queue<TelemetryPayload> pending;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }

                    // The queue is snapshotted and cleared so posting happens outside the lock and
                    // Enqueue is not blocked during network calls.
                    pending = new Queue<TelemetryPayload>(_queue);
                    _queue.Clear();
                }

                while (pending.Count > 0)
                {
                    TelemetryPayload payload = pending.Peek();
                    try
                    {
                        // The payload is dequeued only after a successful post, so the failing
                        // payload stays at the head of pending for requeue.
                        await _postAsync(payload);
                        pending.Dequeue();
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Failed to post cloud telemetry; will retry on next flush ", ex);
                        Requeue(pending);
                        // Stops at the first failure so later events are not sent ahead of the
                        // failed one, keeping order on the next flush.
                        return;
                    }
                }
            }
            finally
            {
                // The flag is cleared in finally, including on the early empty-queue return, so
                // later flushes can run.
                Interlocked.Exchange(ref _flushing, 0);
            }
        }

        /// <summary>
        /// Unsent payloads go ahead of events queued during the send, keeping the original order,
        /// and the cap is applied again afterward.
        /// </summary>
        private void Requeue(Queue<TelemetryPayload> unsent)
        {
            lock (_lock)
            {
                TelemetryPayload[] queuedDuringSend = _queue.ToArray();
                _queue.Clear();

                foreach (TelemetryPayload payload in unsent)
                {
                    _queue.Enqueue(payload);
                }

                foreach (TelemetryPayload payload in queuedDuringSend)
                {
                    _queue.Enqueue(payload);
                }

                // After a long outage the cap trims from the front, so the oldest unsent events
                // are dropped first.
                while (_queue.Count > _maxQueue)
                {
                    _queue.Dequeue();
                }
            }
        }

        private void TryStartFlush()
        {
            Task.Run(() => FlushAsync());
        }

        /// <summary>
        /// Disposal is set under the lock so later Enqueue calls are ignored; the timer stops
        /// before the final flush.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }

            _flushTimer.Dispose();
            try
            {
                // Best effort: Dispose should not block indefinitely when the host is shutting down.
                if (!Task.Run(() => FlushAsync()).Wait(DISPOSE_FLUSH_TIMEOUT))
                {
                    _logger.Warn("Final telemetry flush on dispose timed out; some queued events may not have been sent.");
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Final telemetry flush on dispose did not complete cleanly ", ex);
            }
        }
    }
}
