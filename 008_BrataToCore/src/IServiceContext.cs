using System;

namespace BrataTo.Core
{
    /// <summary>
    /// Represents a collection of associated services used in the service provider. Incorporates IDisposable since they are created through <see cref="ContextBuilder"/>.
    /// </summary>
    public interface IServiceContext : IDisposable
    {
        /// <summary>
        /// The context owns this provider, and disposing the context is expected to release its
        /// services.
        /// </summary>
        IServiceProvider ServiceProvider { get; }
    }
}
