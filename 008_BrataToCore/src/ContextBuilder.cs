/*
 * Collects service registrations and ready instances, then Build orders the registrations so that
 * constructor dependencies are created before the services that need them, and returns a
 * QvsServiceProvider over the result. AddService records an Entry holding the first public
 * constructor and the explicit arguments, while AddRequired puts instances straight into
 * _instanceMap. BuildContext counts how many registered constructors take each type, repeatedly
 * removes entries that nothing still depends on, and stacks them so that popping yields
 * dependencies first. Each instance is built through CreateInstance, and every new disposable goes
 * onto one shared stack.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrataTo.Core
{
    public sealed class ContextBuilder
    {
        private readonly List<Entry> _entries;
        private readonly IServiceProvider _parentProvider;
        /// <summary>
        /// Holds the AddRequired instances. During Build the same dictionary receives every
        /// constructed service and becomes the provider's container.
        /// </summary>
        private readonly Dictionary<Type, object> _instanceMap;
        /// <summary>
        /// Disposables in the order they were added. The provider pops this stack, so later-built
        /// services are disposed before their dependencies, and AddRequired instances, pushed
        /// before Build, are disposed last.
        /// </summary>
        private readonly Stack<IDisposable> _disposer;

        public ContextBuilder(IServiceProvider parentProvider)
        {
            _entries = new List<Entry>();
            _parentProvider = parentProvider;
            _instanceMap = new Dictionary<Type, object>();
            _disposer = new Stack<IDisposable>();
        }

        public ContextBuilder AddService<TEntry>(params object[] constructorParams)
        {
            var entryType = typeof(TEntry);
            // Reads only the parameter types for ordering; the real call happens later in
            // CreateInstance. A type with no public constructor throws IndexOutOfRangeException
            // here.
            var constructorInfo = entryType.GetConstructors()[0];

            var entry = new Entry
            {
                FactoryType = entryType,
                InterfaceType = default,
                ConstructorInfo = constructorInfo,
                Parameters = constructorParams
            };
            _entries.Add(entry);
            return this;
        }

        public ContextBuilder AddService<TInterface, TEntry>(params object[] constructorParams)
        {
            var entryType = typeof(TEntry);
            var interfaceType = typeof(TInterface);
            var constructorInfo = entryType.GetConstructors()[0];

            var entry = new Entry
            {
                FactoryType = entryType,
                InterfaceType = interfaceType,
                ConstructorInfo = constructorInfo,
                Parameters = constructorParams
            };
            _entries.Add(entry);
            return this;
        }

        private void TryAddToDisposer(object instance)
        {
            // The Contains check keeps one instance added under several keys from being pushed,
            // and later disposed, more than once.
            if (instance is IDisposable disposable && !_disposer.Contains(disposable))
            {
                _disposer.Push(disposable);
            }
        }

        public void AddRequired<T>(T instance)
            where T : class
        {
            // Dictionary.Add throws if the type is already present. An entry with the same factory
            // type is then reused by InstantiateServices rather than built.
            _instanceMap.Add(typeof(T), instance);
            TryAddToDisposer(instance);
        }

        public void AddRequired<Ti, Ts>(Ts instance)
            where Ts : class
        {
            // Stored under both keys so dependents can ask for either type. Ti equal to Ts throws
            // on the second Add.
            _instanceMap.Add(typeof(Ti), instance);
            _instanceMap.Add(typeof(Ts), instance);
            TryAddToDisposer(instance);
        }

        public IServiceProvider Build()
        {
            var (serviceMap, disposer) = BuildContext();
            // The parent provider answers lookups that the built map cannot.
            return new QvsServiceProvider(serviceMap, disposer, _parentProvider);
        }

        private void PopulateCounterListAndMap(List<Counter> counterList, Dictionary<Type, Counter> counterMap)
        {
            foreach (var entry in _entries)
            {
                var counter = new Counter
                {
                    relatedEntry = entry
                };

                // The two type keys
                if (!counterMap.ContainsKey(entry.FactoryType))
                {
                    // A repeated factory type keeps the first counter as the map target, but both
                    // counters still go into the list.
                    counterMap.Add(entry.FactoryType, counter);
                }

                // Only add interface ref if it isn't default.
                if (entry.InterfaceType != default)
                {
                    // Unlike the factory key, an interface type already in the map, whether as an
                    // interface or as a factory type, makes Add throw.
                    counterMap.Add(entry.InterfaceType, counter);
                }

                // The counter list
                counterList.Add(counter);
            }
        }

        private void UpdateRefCounts(Dictionary<Type, Counter> counterMap)
        {
            foreach (var entry in _entries)
            {
                var parameters = entry.ConstructorInfo.GetParameters();
                foreach (var prm in parameters)
                {
                    // refCount becomes the number of constructor parameters, across all entries,
                    // whose type is registered. For example, A(B b) and C(B b) give B a count of 2
                    // and give A and C 0. Unregistered parameter types, supplied explicitly or by
                    // the parent, are not counted.
                    if (counterMap.TryGetValue(prm.ParameterType, out var counter))
                    {
                        counter.refCount++;
                    }
                }
            }
        }

        private void PopulateConstructionStack(Stack<Entry> constructionStack, List<Counter> counterList, Dictionary<Type, Counter> counterMap)
        {
            while (counterList.Count > 0)
            {
                // Re-sorting on each pass brings the lowest count to the front. List.Sort is not
                // stable, so ties at zero come out in no fixed order.
                counterList.Sort();
                var counter = counterList[0];
                counterList.RemoveAt(0);

                // Factory type per counter guaranteed to be in map
                if (counter.refCount == 0)
                {
                    // Factory entry is a dependency for construction,
                    // but it is not necessarily related to this counter
                    // and thus not guaranteed a count correction
                    constructionStack.Push(counter.relatedEntry);

                    // Removing this entry frees its dependencies. For A(B) with B(), A goes first,
                    // B drops from 1 to 0 and follows, and the stack then pops B before A.
                    foreach (var prm in counter.relatedEntry.ConstructorInfo.GetParameters())
                    {
                        if (counterMap.TryGetValue(prm.ParameterType, out Counter prmCountItem))
                        {
                            prmCountItem.refCount--;
                        }
                    }
                }
                else
                {
                    // The smallest remaining count is above zero, so every remaining entry is
                    // still needed by another. A cycle such as A(B) with B(A) leaves both at 1 and
                    // ends here.
                    throw new InvalidOperationException("No resolution to dependency order.");
                }
            }
        }

        private (Dictionary<Type, object> instanceMap, Stack<IDisposable> disposer) InstantiateServices(InstanceMapWrapper instanceMapWrapper, Stack<Entry> constructionStack)
        {
            while (constructionStack.Count > 0)
            {
                var entry = constructionStack.Pop();

                // An instance already stored under the factory type, from AddRequired or an
                // earlier entry of the same type, is reused rather than built again.
                if (!instanceMapWrapper.InstanceMap.TryGetValue(entry.FactoryType, out object instance))
                {
                    // This is the IServiceProvider extension. Parameters come first from
                    // entry.Parameters, then from the wrapper's map of services built so far, then
                    // from the parent.
                    instance = instanceMapWrapper.CreateInstance(entry.FactoryType, entry.Parameters);
                    instanceMapWrapper.AddService(entry.FactoryType, instance);
                    if (instance is IDisposable disposable && !_disposer.Contains(disposable))
                    {
                        _disposer.Push(disposable);
                    }
                }

                if (entry.InterfaceType != default)
                {
                    // Uses Add, so an interface key that is already present, for example from
                    // AddRequired<Ti, Ts>, throws ArgumentException.
                    instanceMapWrapper.AddInterface(entry.InterfaceType, instance);
                }
            }

            // Returns the builder's own dictionary and stack, not copies.
            return (instanceMapWrapper.InstanceMap, _disposer);
        }

        private (IReadOnlyDictionary<Type, object> instanceMap, Stack<IDisposable> disposer) BuildContext()
        {
            /*
             * Use a sort-of topological sort.
             * For each entry, increment a counter for each of its dependencies (Dependencies as constructor args)
             * Build a stack of entries in order of highest counter entries first
             * Iteratively construct services from the stack, adding to a dictionary with the services available and their construction params
            */

            var counterMap = new Dictionary<Type, Counter>(_entries.Count);
            var counterList = new List<Counter>(_entries.Count);
            PopulateCounterListAndMap(counterList, counterMap);
            UpdateRefCounts(counterMap);

            var constructionStack = new Stack<Entry>(_entries.Count);
            PopulateConstructionStack(constructionStack, counterList, counterMap);

            var container = new InstanceMapWrapper(_instanceMap, _parentProvider);

            var (serviceMap, disposer) = InstantiateServices(container, constructionStack);
            return (serviceMap, disposer);
        }

        /// <summary>
        /// Pairs an entry with the number of registered constructors that still need its type.
        /// Ordering uses that count only.
        /// </summary>
        private class Counter : IComparable<Counter>
        {
            public int refCount;
            public Entry relatedEntry;

            public int CompareTo(Counter other)
            {
                if (other == null)
                {
                    // Sorts null after any counter.
                    return -1;
                }
                return this.refCount.CompareTo(other.refCount);
            }
        }

        /// <summary>
        /// Exposes the map being built as an IServiceProvider so that CreateInstance can find
        /// constructor dependencies among the services created so far.
        /// </summary>
        private class InstanceMapWrapper : IServiceProvider
        {
            private readonly Dictionary<Type, object> _instanceMap;
            private readonly IServiceProvider _parentProvider;

            public Dictionary<Type, object> InstanceMap { get => _instanceMap; }

            public InstanceMapWrapper(Dictionary<Type, object> instanceMap, IServiceProvider parentProvider)
            {
                _instanceMap = instanceMap;
                _parentProvider = parentProvider;
            }

            public object GetService(Type serviceType)
            {
                object instance = default;
                if (!InstanceMap.TryGetValue(serviceType, out instance))
                {
                    instance = _parentProvider.GetService(serviceType);
                }
                return instance;
            }

            public void AddService(Type serviceType, object instance)
            {
                InstanceMap.Add(serviceType, instance);
            }

            public void AddInterface(Type interfaceType, object instance)
            {
                InstanceMap.Add(interfaceType, instance);
            }
        }

        private struct Entry
        {
            public Type FactoryType;
            public Type InterfaceType;
            public ConstructorInfo ConstructorInfo;
            public object[] Parameters;
        }
    }
}
