/*
 * Supplies context snapshots and the tracking flag, and switches the current QVS session.
 */
namespace BrataTo.Telemetry
{
    internal interface IManagesContext
    {
        ContextDetails CurrentContextDetails { get; }

        bool IsTrackingEnabled { get; }

        void UpdateCurrentContext(QvsSession qvsSession);
    }
}
