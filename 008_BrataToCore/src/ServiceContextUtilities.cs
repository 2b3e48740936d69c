using System;
using System.Reflection;

namespace BrataTo.Core
{
    public static class ServiceContextUtilities
    {
        /// <summary>  
        /// Gets a required service, returning an instance if available,
        /// throwing an exception if unavailable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static T GetRequired<T>(this IServiceProvider self)
            where T : class
        {
            if (self is null)
            {
                throw new ArgumentNullException(nameof(self));
            }
            var instance = (T)self.GetService(typeof(T));
            // Null and a missing service are treated alike, so a registered null counts as absent.
            if (instance == default)
            {
                throw new InvalidOperationException("Required service '" +
                                                   $"{typeof(T).FullName}' not found.");
            }
            return instance;
        }

        /// <summary>  
        /// Gets a required context from the service provider, returning an instance if available,
        /// throwing an exception if unavailable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static T GetRequired<T>(this IServiceContext self)
            where T : class
        {
            if (self is null)
            {
                throw new ArgumentNullException(nameof(self));
            }
            var instance = (T)self.ServiceProvider.GetService(typeof(T));
            if (instance == default)
            {
                throw new InvalidOperationException("Required service '" +
                                                   $"{typeof(T).FullName}' not found.");
            }
            return instance;
        }

        ///<summary>
        /// Construct a service type through its single public constructor, using the supplied
        /// arguments at higher priority than services in the container. If the provided parameters
        /// are not enough, container services are used, then optional parameter defaults.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="providedParams"></param>
        /// <exception cref="InvalidOperationException">Required constructor service not found</exception>
        /// <exception cref="ArgumentOutOfRangeException">Not exactly one public constructor found</exception>
        public static T CreateInstance<T>(this IServiceProvider self, params object[] providedParams)
        {
            return (T)self.CreateInstance(typeof(T), providedParams);
        }

        public static object CreateInstance(this IServiceProvider self, Type serviceType, params object[] providedParams)
        {
            if (self is null)
            {
                throw new ArgumentNullException(nameof(self));
            }
            if (serviceType is null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }
            // Provided arguments are matched by runtime type, so null ones cannot be matched and
            // are rejected up front.
            for (int i = 0; i < providedParams.Length; i++)
            {
                if (providedParams[i] is null)
                {
                    throw new ArgumentNullException(
                        $"Provided argument at index '{i}' is null");
                }
            }

            var constructors = serviceType.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            var ctorCount = constructors.Length;
            if (ctorCount != 1)
            {
                throw new ArgumentOutOfRangeException(
                    $"Requested service type '{serviceType.Name}' returns " +
                    $"{ctorCount} public constructors, expected 1");
            }
            var ctorToRun = constructors[0];
            var ctorParams = ctorToRun.GetParameters();
            var ctorCount2 = ctorParams.Length;
            var pcCount = providedParams.Length;
            var neededParams = new object[ctorCount2];

            // pci only moves forward, so provided arguments are consumed in order. Example: with
            // constructor (ILog, string, int) and provided ("a", 5), the ILog comes from the
            // container, the string takes "a", and the int takes 5.
            var pci = 0;
            for (var i = 0; i < ctorCount2; i++)
            {
                var isOptional = ctorParams[i].HasDefaultValue;
                var paramType = ctorParams[i].ParameterType;
                object param = default;
                // An argument that fits no parameter is skipped for this parameter and can match a
                // later one.
                for (var j = pci; j < pcCount; j++)
                {
                    var arg = providedParams[j];
                    if (paramType.IsAssignableFrom(arg.GetType()))
                    {
                        param = arg;
                        pci = j + 1;
                        break;
                    }
                }
                // A value-type default such as 0 or false compares unequal to null after boxing,
                // so it is kept; only null falls through to the container.
                if (param == default)
                {
                    param = self.GetService(paramType);
                    if (param == default)
                    {
                        if (isOptional)
                        {
                            // The container is checked before the optional default, so a
                            // registered service wins over the default value.
                            param = ctorParams[i].DefaultValue;
                        }
                        else
                        {
                            throw new InvalidOperationException(
                                $"Required service '{paramType}' not found during construction of {serviceType}");
                        }
                    }
                }
                neededParams[i] = param;
            }
            return ctorToRun.Invoke(neededParams);
        }
    }
}
