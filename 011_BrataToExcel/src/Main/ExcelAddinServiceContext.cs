/*
 * Creates the add-in level service container as a child of the ribbon context's provider,
 * registers a session context factory in it, and gives the ribbon controller registry a controller
 * factory bound to this context. Construction time is logged at debug level, and Dispose releases
 * the container.
 */
using log4net;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Core;
using System;
using System.Diagnostics;

namespace BrataTo.Excel.Main
{
    internal sealed class ExcelAddinServiceContext : IServiceContext, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelAddinServiceContext));
        private readonly QvsServiceProvider _serviceContainer;

        #region Construction
        public IServiceProvider ServiceProvider => _serviceContainer;

        public ExcelAddinServiceContext(ExcelRibbonServiceContext parentContext)
        {
            // A null parent fails fast, before any container is built.
            if (parentContext is null) throw new ArgumentNullException(nameof(parentContext));

            _logger.DebugFormat("Creating {0}...", nameof(ExcelAddinServiceContext));
            var sw = Stopwatch.StartNew();
            var builder = new ContextBuilder(parentContext.ServiceProvider);
            // The built provider is cast to QvsServiceProvider so services can be added to it; any
            // other returned type throws InvalidCastException here.
            _serviceContainer = (QvsServiceProvider)builder.Build();
            _serviceContainer.AddService(new SessionServiceContextFactory(_serviceContainer));

            var controllerFactory = new ExcelRibbonControllerFactory(this);
            _serviceContainer.GetRequired<RibbonControllerRegistry>().AssignFactory(controllerFactory);

            sw.Stop();
            _logger.DebugFormat("{0} created in {1}.", nameof(ExcelAddinServiceContext), sw.Elapsed.TotalSeconds);
        }

        public void Dispose()
        {
            _serviceContainer.Dispose();
        }
        #endregion
    }
}
