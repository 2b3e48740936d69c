/*
 * Disposable handle giving access to a registry-held service context.
 */
using System;

namespace BrataTo.Core
{
    public interface IContextHandle<TContext> : IDisposable
        where TContext : IServiceContext
    {
        TContext Context { get; }
    }
}
