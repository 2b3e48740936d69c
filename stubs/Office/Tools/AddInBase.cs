// Stand-in for the VSTO add-in runtime: Microsoft.Office.Tools.AddInBase (base of an add-in's ThisAddIn),
// Factory (the per-application factory handed to ThisAddIn) and IStartup (what the Office runtime calls on
// the add-in, in order: Initialize, RequestService(ribbon), FinishInitialization, ..., OnShutdown).
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>The calls the Office runtime makes on an add-in; the host stand-in makes them.</summary>
    public interface IStartup
    {
        void Initialize();
        object RequestService(Guid serviceGuid);
        void FinishInitialization();
        void OnShutdown();
    }

    public abstract class Factory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider,
            string primaryCookie, string identifier, object containerComponent)
            => new CustomTaskPaneCollection();
    }

    public abstract class AddInBase : IStartup
    {
        private readonly IServiceProvider _serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
            Identifier = identifier;
        }

        public string Identifier { get; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>The host object the runtime offers under this type (e.g. the Application).</summary>
        protected internal T GetHostItem<T>(Type type, string cookie)
            => (T)_serviceProvider?.GetService(type);

        protected virtual void Initialize() { }

        protected virtual void FinishInitialization() { }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        /// <summary>Office asks for the ribbon object by the IRibbonExtensibility interface id.</summary>
        protected virtual object RequestService(Guid serviceGuid)
            => serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        void IStartup.Initialize() => Initialize();
        object IStartup.RequestService(Guid serviceGuid) => RequestService(serviceGuid);
        void IStartup.FinishInitialization() => FinishInitialization();
        void IStartup.OnShutdown() => OnShutdown();
    }
}
