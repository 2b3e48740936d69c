using System;

namespace BrataTo.Common.Main
{
    /// <summary>
    /// Scopes in which the host stops redrawing (and shows a wait cursor) while BrataTo changes the
    /// document. Scopes nest: the host state is set when the outermost one opens and restored
    /// when the outermost one closes.
    /// </summary>
    public abstract class BusyScopeProvider
    {
        private int _depth;

        public IDisposable CreateWaitScope(bool shouldExitEditMode = false) => Enter(true, shouldExitEditMode);

        public IDisposable CreateRedrawScope(bool shouldExitEditMode = false) => Enter(false, shouldExitEditMode);

        protected abstract void OpenScope(bool shouldExitEditMode);

        protected abstract void ShowWaitCursor();

        protected abstract void CloseScope();

        private IDisposable Enter(bool showWaitCursor, bool shouldExitEditMode)
        {
            if (_depth == 0)
                OpenScope(shouldExitEditMode);
            _depth++;
            if (showWaitCursor)
                ShowWaitCursor();
            return new Scope(this);
        }

        private void Exit()
        {
            _depth--;
            if (_depth == 0)
                CloseScope();
        }

        private sealed class Scope : IDisposable
        {
            private BusyScopeProvider _owner;

            public Scope(BusyScopeProvider owner)
            {
                _owner = owner;
            }

            /// <summary>A second Dispose does nothing.</summary>
            public void Dispose()
            {
                var owner = _owner;
                _owner = null;
                owner?.Exit();
            }
        }
    }
}
