/*
 * Checks that BusyScopeProvider calls its host hooks only at the edges of nested scopes.
 * RecordingProvider logs every hook call. The host is opened once for the outermost scope with its
 * exit-edit flag, the wait cursor is shown for every wait scope, and the host closes once when the
 * outermost scope ends.
 */
using System.Collections.Generic;
using BrataTo.Common.Main;
using Xunit;

namespace BrataTo.Tests.Common
{
    public class BusyScopeProviderTests
    {
        private sealed class RecordingProvider : BusyScopeProvider
        {
            public readonly List<string> Calls = new List<string>();
            protected override void OpenScope(bool shouldExitEditMode) => Calls.Add("open " + shouldExitEditMode);
            protected override void ShowWaitCursor() => Calls.Add("wait");
            protected override void CloseScope() => Calls.Add("close");
        }

        [Fact]
        public void NestedScopesOpenAndCloseTheHostOnce()
        {
            var provider = new RecordingProvider();

            var outer = provider.CreateWaitScope(true);
            using (provider.CreateRedrawScope())
            {
                // The nested redraw scope adds nothing, and the inner wait scope adds only "wait".
                provider.CreateWaitScope().Dispose();
            }
            Assert.Equal(new[] { "open True", "wait", "wait" }, provider.Calls);

            outer.Dispose();
            // A second Dispose of the same scope adds no second "close".
            outer.Dispose();
            Assert.Equal(new[] { "open True", "wait", "wait", "close" }, provider.Calls);

            // A redraw scope opened on its own opens the host with False.
            using (provider.CreateRedrawScope()) { }
            Assert.Equal(new[] { "open True", "wait", "wait", "close", "open False", "close" }, provider.Calls);
        }
    }
}
