namespace BrataTo.IdentityManagement
{
    public class ServerFeatures
    {
        private readonly ServerFeature _features;

        public ServerFeature Features => _features;

        /// <summary>
        /// Creates a new instance of ServerFeatures based on the server type.
        /// </summary>
        /// <param name="serverType">The type of server being used.</param>
        /// <returns>A ServerFeatures instance with appropriate features.</returns>
        public static ServerFeatures CreateServerFeatures(ServerType serverType)
        {
            // QTS servers get no optional features at all.
            if (serverType == ServerType.QTS)
            {
                return new ServerFeatures(ServerFeature.None);
            }

            // Every other server type gets the full set of snapshots, rewrite and cloud telemetry.
            return new ServerFeatures(ServerFeature.Snapshots | ServerFeature.Rewrite | ServerFeature.CloudTelemetry);
        }

        private ServerFeatures(ServerFeature features)
        {
            _features = features;
        }

        /// <summary>
        /// Checks if a specific feature is supported by the server.
        /// </summary>
        /// <param name="feature">The feature to check.</param>
        /// <returns>True if the feature is supported, false otherwise.</returns>
        public bool IsFeatureSupported(ServerFeature feature)
        {
            // True only if every bit of feature is set, so a combined flag needs all its parts;
            // passing None always returns true.
            return (_features & feature) == feature;
        }
    }
}
