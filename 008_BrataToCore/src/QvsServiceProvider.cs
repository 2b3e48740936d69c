/*
 * Maps service types to instances. Lookups check this provider's own map before asking an optional
 * parent. The disposable instances it holds are disposed in reverse order of addition. Services
 * are added either as ready instances or built by ServiceContextUtilities.CreateInstance, which
 * resolves constructor parameters through this provider. A type the parent already resolves cannot
 * be added, so a child never shadows its parent.
 */
using System;
using System.Collections.Generic;

namespace BrataTo.Core
{
    public class QvsServiceProvider : IServiceProvider, IDisposable
    {
        private readonly Dictionary<Type, object> _container;
        private readonly Stack<IDisposable> _disposeStack;
        private readonly IServiceProvider _parent;

        public QvsServiceProvider(IServiceProvider parent = null)
        {
            _container = new Dictionary<Type, object>();
            _disposeStack = new Stack<IDisposable>();
            _parent = parent;
        }

        internal QvsServiceProvider(
            IReadOnlyDictionary<Type, object> instanceMap,
            Stack<IDisposable> disposer,
            IServiceProvider parent = null)
        {
            // The cast works because ContextBuilder passes a Dictionary. This provider keeps using
            // that same object, and the same stack, for later additions.
            _container = (Dictionary<Type, object>)instanceMap;
            _disposeStack = disposer;
            _parent = parent;
        }

        public void AddService(Type serviceType, object serviceInstance)
        {

            if (serviceType is null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }
            if (serviceInstance is null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }
            // Disallow registering services that exist in the parent provider
            if (_parent?.GetService(serviceType) != null)
            {
                throw new ArgumentException("Service found in parent container", nameof(serviceType));
            }
            try
            {
                _container.Add(serviceType, serviceInstance);
                // The Contains check means an instance registered under two types, as
                // AddService<Ti, Ts> does, is pushed, and so disposed, only once.
                if (serviceInstance is IDisposable Disposable && !_disposeStack.Contains(Disposable))
                {
                    _disposeStack.Push(Disposable);
                }
            }
            catch (ArgumentException ex)
            {
                // A duplicate key from Dictionary.Add is rethrown with the service name.
                throw new ArgumentException("Unable to add service '" + $"{serviceType.Name}'", ex);
            }
        }

        /// <summary>
        /// Adds the given instance to the container and returns the instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="service"></param>
        /// <exception cref="ArgumentException"></exception>
        public T AddService<T>(T service)
            where T : class
        {
            if (service is null)
            {
                throw new ArgumentNullException(nameof(service));
            }
            AddService(typeof(T), service);
            return service;
        }

        /// <summary>
        /// Adds the given instance to the container, assigned to the interface type of Ti. Returns the instance cast to type Ti
        /// </summary>
        /// <typeparam name="Ti"></typeparam>
        /// <typeparam name="Ts"></typeparam>
        /// <param name="service"></param>
        /// <exception cref="ArgumentException"></exception>
        public Ti AddService<Ti, Ts>(Ts service)
            where Ts : class, Ti
        {
            if (service is null)
            {
                throw new ArgumentNullException(nameof(service));
            }
            // Registers the interface first. If the second call throws, for example when Ti equals
            // Ts, the first registration stays.
            AddService(typeof(Ti), service);
            AddService(typeof(Ts), service);
            return service;
        }

        public T CreateAndAddService<T>(params object[] providedParams)
        {
            // Missing constructor parameters are resolved from this provider, so dependencies must
            // be added earlier.
            var instance = ServiceContextUtilities.CreateInstance<T>(this, providedParams);
            AddService(typeof(T), instance);
            return instance;
        }

        /// <summary>
        /// Construct a service of type <typeparamref name="Ts" />, add it to the service map and also assign it to the <typeparamref name="Ti" /> interface.
        /// </summary>
        /// <typeparam name="Ti"></typeparam>
        /// <typeparam name="Ts"></typeparam>
        /// <param name="providedParams"></param>
        /// <returns></returns>
        public Ts CreateAndAddService<Ti, Ts>(params object[] providedParams)
            where Ts : class, Ti
        {
            var instance = ServiceContextUtilities.CreateInstance<Ts>(this, providedParams);
            this.AddService<Ti, Ts>(instance);
            return instance;
        }

        #region IServiceProvider

        public object GetService(Type serviceType)
        {
            if (serviceType is null) throw new ArgumentNullException(nameof(serviceType));

            if (_container.TryGetValue(serviceType, out object instance))
            {
                return instance;
            }
            else
            {
                // Null when neither this map nor the parent chain has the type.
                return _parent?.GetService(serviceType);
            }
        }

        public T GetService<T>()
        {
            // Casts the looked-up object, so a missing service comes back as null for reference
            // types.
            return (T)GetService(typeof(T));
        }

        #endregion IServiceProvider

        #region IDisposable

        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposedValue;

        public void Dispose()
        {
            if (!_disposedValue)
            {
                while (_disposeStack.Count > 0)
                {
                    // Stack order disposes the last added first, so a service added after its
                    // dependency is disposed before it.
                    _disposeStack.Pop().Dispose();
                }
                _disposedValue = true;
            }
        }

        #endregion IDisposable
    }
}
