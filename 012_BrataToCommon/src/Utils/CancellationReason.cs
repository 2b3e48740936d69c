using System.Threading;

namespace BrataTo.Common.Utils
{
    /// <summary>
    /// Describes why a <see cref="CancellationToken"/> was triggered.
    /// </summary>
    public enum CancellationReason
    {
        /// <summary>The token was not cancelled by this application.</summary>
        None,
        /// <summary>The user clicked the Stop button.</summary>
        Manual,
        /// <summary>The operation timed out.</summary>
        Timeout
    }
}
