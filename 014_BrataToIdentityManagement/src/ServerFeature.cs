namespace BrataTo.IdentityManagement
{
    using System;

    /// <summary>
    /// Flag values combine bitwise: Snapshots | CloudTelemetry equals 5.
    /// </summary>
    [Flags]
    public enum ServerFeature
    {
        None = 0,
        Snapshots = 1,
        Rewrite = 2,
        CloudTelemetry = 4
    }
}
