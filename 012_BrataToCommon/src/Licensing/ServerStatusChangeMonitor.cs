/*
 * Tracks whether the server answers by sending a GET to its server-type endpoint every minute from
 * a timer, and on demand through CheckAsync. A success status code counts as online; an error
 * status or any exception counts as offline. ServerStatusChanged is raised only when the result
 * differs from IsOnline.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BrataTo.IdentityManagement;
using log4net;

namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// Pings the server once a minute and reports when it becomes reachable or unreachable.
    /// </summary>
    public sealed class ServerStatusChangeMonitor : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerStatusChangeMonitor));
        private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromMinutes(1);

        private readonly ServerClient _serverClient;
        private readonly Timer _timer;

        /// <summary>Raised with the new state when reachability changes.</summary>
        public event Action<bool> ServerStatusChanged;

        /// <summary>
        /// Starting as true means a reachable server raises nothing on the first check, while an
        /// unreachable one is reported at once.
        /// </summary>
        public bool IsOnline { get; private set; } = true;

        public ServerStatusChangeMonitor(ServerClient serverClient)
        {
            _serverClient = serverClient ?? throw new ArgumentNullException(nameof(serverClient));
            // The first tick comes one minute after construction. The returned task is discarded,
            // which is why CheckAsync catches its own exceptions.
            _timer = new Timer(_ => { _ = CheckAsync(); }, null, CHECK_INTERVAL, CHECK_INTERVAL);
        }

        public async Task<bool> CheckAsync()
        {
            bool online;
            try
            {
                // Because of ConfigureAwait(false), ServerStatusChanged may be raised on a
                // thread-pool thread.
                using (var response = await _serverClient.HttpClientManager.SendRequestAsync(ServerClient.SERVER_TYPE_ENDPOINT, HttpMethod.Get).ConfigureAwait(false))
                {
                    online = response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _logger.Info("Server not reachable: " + ex.Message);
                online = false;
            }

            // Comparing against the previous state turns the periodic check into change
            // notifications.
            if (online != IsOnline)
            {
                IsOnline = online;
                ServerStatusChanged?.Invoke(online);
            }
            return online;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
