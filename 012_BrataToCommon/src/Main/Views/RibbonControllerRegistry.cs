using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Office = Microsoft.Office.Core;

namespace BrataTo.Common.Main.Views
{
    /// <summary>
    /// Registry for holding RibbonControllers. Provides controller lookup capability
    /// and creation/destruction methods.
    /// </summary>
    public sealed class RibbonControllerRegistry : IDisposable
    {
        /// <summary>
        /// One controller per window id from the window service. Two contexts that map to the same
        /// id share one entry.
        /// </summary>
        private readonly Dictionary<int, RibbonController> _controllerMap;
        private readonly ITriggeringWindowService _windowService;
        /// <summary>
        /// Not readonly: set by AssignFactory and cleared by ReleaseFactory. CreateController
        /// throws while it is null.
        /// </summary>
        private IRibbonControllerFactory _controllerFactory;
        private bool _disposedValue;

        public bool HasAnyActiveControllers => _controllerMap.Count > 0;

        public RibbonControllerRegistry(ITriggeringWindowService windowService)
        {
            _controllerMap = new Dictionary<int, RibbonController>();
            _windowService = windowService ?? throw new ArgumentNullException(nameof(windowService));
        }

        /// <summary>
        /// Assign a controller factory responsible for instantiating the desired RibbonController type.
        /// </summary>
        public void AssignFactory(IRibbonControllerFactory controllerFactory)
        {
            _controllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
        }

        /// <summary>
        /// Release the assigned factory.
        /// </summary>
        public void ReleaseFactory()
        {
            if (_controllerFactory == null)
            {
                throw new InvalidOperationException("No factory to be released");
            }
            _controllerFactory = null;
        }

        /// <summary>
        /// Create a controller for the context, assuming that context has not been seen before.
        /// </summary>
        public async Task CreateController(object context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            else if (_controllerFactory == null)
            {
                throw new InvalidOperationException("A factory must be assigned first.");
            }

            // Assume that the context has not been seen before. Create a new RibbonController.
            int contextId = _windowService.GetWindowId(context);
            // The factory may return null, in which case nothing is registered. Add throws
            // ArgumentException if the id is already present, which is why the context is assumed
            // to be new.
            var newController = await _controllerFactory.CreateAsync(context, contextId);

            if (newController != null)
            {
                _controllerMap.Add(contextId, newController);
            }
        }

        /// <summary>
        /// Destroy a RibbonController identified by contextId.
        /// These correspond to contexts that are currently exposed to the user (e.g. they may
        /// have multiple contexts while in the ribbon) and are "live".
        /// </summary>
        public void DestroyController(int contextId)
        {
            // Unknown ids throw rather than being ignored. The controller is disposed only after
            // it has left the map, so lookups during its disposal no longer find it.
            if (_controllerMap.TryGetValue(contextId, out RibbonController controller) && _controllerMap.Remove(contextId))
            {
                controller.Dispose();
            }
            else
            {
                throw new InvalidOperationException("Given context was not found.");
            }
        }

        /// <summary>
        /// Destroy a RibbonController identified by context object.
        /// These correspond to contexts that are currently exposed to the user (e.g. they may
        /// have multiple contexts while in the ribbon) and are "live".
        /// </summary>
        public void DestroyController(object context)
        {
            int contextId = _windowService.GetWindowId(context);
            DestroyController(contextId);
        }

        /// <summary>
        /// Get a RibbonController based on an Office context object.
        /// </summary>
        internal RibbonController GetController(object context)
        {
            int contextId = _windowService.GetWindowId(context);
            // Returns null for an unregistered context. The indexer below throws
            // KeyNotFoundException instead.
            return _controllerMap.TryGetValue(contextId, out RibbonController controller) ? controller : null;
        }

        internal RibbonController GetController(Office.IRibbonControl control)
        {
            var context = control.Context;
            int contextId = _windowService.GetWindowId(context);
            if (!_controllerMap.TryGetValue(contextId, out RibbonController controller))
            {
                return null;
            }
            else
            {
                return controller;
            }
        }

        internal RibbonController this[Office.IRibbonControl control]
        {
            get
            {
                var context = control.Context;
                int contextId = _windowService.GetWindowId(context);
                // Throws KeyNotFoundException when no controller exists. Callers check
                // HasController first or use GetController.
                return _controllerMap[contextId];
            }
        }

        internal bool HasController(Office.IRibbonControl control)
        {
            var context = control.Context;
            int contextId = _windowService.GetWindowId(context);
            return _controllerMap.ContainsKey(contextId);
        }

        internal void DestroyAllControllers()
        {
            // Controllers are disposed while enumerating Values. RibbonController.Dispose does not
            // call back into this registry, so the map is not changed mid-loop. Clear runs only
            // after the loop.
            foreach (var controller in _controllerMap.Values)
            {
                controller.Dispose();
            }
            _controllerMap.Clear();
        }

        public void Dispose()
        {
            if (!_disposedValue)
            {
                // The flag is set after destruction, so a Dispose that throws part-way can be
                // called again.
                DestroyAllControllers();
                _disposedValue = true;
            }
        }
    }
}
