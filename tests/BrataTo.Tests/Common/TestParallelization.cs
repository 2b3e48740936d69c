using Xunit;

// The add-in keeps process-wide state (user settings, TelemetryManager, its navigation sink and
// log4net appenders); tests that touch it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
