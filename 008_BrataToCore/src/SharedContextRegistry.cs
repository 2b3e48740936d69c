/*
 * Shares service contexts by string id and disposes each one when its last handle is disposed.
 * Every ContextHandle adds one reference when constructed and removes one on Dispose.
 * RegisterContext and TryGetHandle both hand out such handles. For example, registering gives a
 * count of 1, a later TryGetHandle makes it 2, and disposing both removes the entry and disposes
 * the context.
 */
using System;
using System.Collections.Generic;

namespace BrataTo.Core
{
    public sealed class SharedContextRegistry<TContext>
        where TContext : class, IServiceContext
    {
        private readonly Dictionary<string, Entry> _registry;

        public SharedContextRegistry()
        {
            _registry = new Dictionary<string, Entry>();
        }

        public bool TryGetHandle(string registryId, out IContextHandle<TContext> handle)
        {
            if (_registry.TryGetValue(registryId, out var entry))
            {
                handle = new ContextHandle(this, registryId, entry.Context);
                return true;
            }
            handle = default;
            return false;
        }

        public IContextHandle<TContext> RegisterContext(string registryId, TContext context)
        {
            // Add throws ArgumentException for an id that is already registered.
            _registry.Add(registryId, new Entry(context));
            return new ContextHandle(this, registryId, context);
        }

        #region Ref Counter

        /// <summary>
        /// Entry is a class, so this changes the stored object in place.
        /// </summary>
        private void IncrementRefCount(string registryId) => _registry[registryId].RefCount++;

        private void DecrementRefCount(string registryId)
        {
            var entry = _registry[registryId];
            if (entry.RefCount > 0)
            {
                if (--entry.RefCount == 0)
                {
                    // Removing before disposal means the id can be registered again, and lookups
                    // no longer find the disposed context.
                    _registry.Remove(registryId);
                    entry.Context.Dispose();
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        #endregion Ref Counter

        #region Disposal

        private sealed class Entry
        {
            public TContext Context { get; }
            public int RefCount;

            public Entry(TContext context)
            {
                Context = context;
                RefCount = 0;
            }
        }

        private sealed class ContextHandle : IContextHandle<TContext>
        {
            private readonly SharedContextRegistry<TContext> _registry;
            private readonly string _registryId;
            public TContext Context { get; }

            public ContextHandle(
                SharedContextRegistry<TContext> registry,
                string registryId,
                TContext context)
            {
                _registry = registry;
                _registryId = registryId;
                Context = context;
                _registry.IncrementRefCount(_registryId);
            }

            #region IDisposeable

            public void Dispose()
            {
                // Each call removes one reference, so each handle must be disposed exactly once.
                _registry.DecrementRefCount(_registryId);
            }
            #endregion IDisposeable
        }

        #endregion
    }
}
