/*
 * Holds at most one service context and disposes it when the last handle referring to it is
 * disposed, after which a new context can be registered. Register and TryGet both return handles
 * that add one reference in their constructor. When the count returns to zero, the slot is
 * cleared.
 */
using System;

namespace BrataTo.Core
{
    public sealed class SingleContextRegistry<TContext>
        where TContext : IServiceContext
    {
        private int _refCount;
        private bool _isSet;
        private TContext _context;

        public bool TryGet(out IContextHandle<TContext> context)
        {
            // Yields a handle, and so adds a reference, only when a context is set.
            context = _isSet ? new ContextHandle(this) : default;
            return _isSet;
        }

        public IContextHandle<TContext> Register(TContext context)
        {
            if (_isSet)
            {
                throw new InvalidOperationException("A context is already registered.");
            }
            _isSet = true;
            _context = context;

            return new ContextHandle(this);
        }

        #region Disposal

        private sealed class ContextHandle : IContextHandle<TContext>
        {
            private readonly SingleContextRegistry<TContext> _registry;
            public TContext Context { get; }

            public ContextHandle(SingleContextRegistry<TContext> registry)
            {
                _registry = registry;
                Context = registry._context;
                _registry._refCount++;
            }

            #region IDisposeable

            public void Dispose()
            {
                if (_registry._refCount > 0)
                {
                    if (--_registry._refCount == 0)
                    {
                        // Clearing _isSet lets Register accept a new context after the last
                        // release.
                        _registry._context.Dispose();
                        _registry._context = default;
                        _registry._isSet = false;
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            #endregion IDisposeable
        }

        #endregion
    }
}
