using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnovia.ServiceModel
{
    /// <summary>
    /// Provides useful extension methods for <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Provides type specifying for <see cref="Require(IServiceProvider, Type, RequireFlags)"/>.
        /// </summary>
        /// <param name="provider">The service provider.</param>
        /// <param name="flags">Specifying how to retrieve the service.</param>
        /// <returns>The service object.</returns>
        public static TService Require<TService>(this IServiceProvider provider, RequireFlags flags = RequireFlags.None)
             where TService : class
        {
            return (TService)provider.Require(typeof(TService), flags);
        }

        public static TResult Require<TResult>(this IServiceProvider provider, Type serviceType, RequireFlags flags = RequireFlags.None)
        {
            return (TResult)provider.Require(serviceType, flags);
        }

        public static object Require(this IServiceProvider provider, Type serviceType, RequireFlags flags = RequireFlags.None)
        {
            return provider.Require(ServiceRequest.Create(serviceType, flags))?.Instance;
        }

        /// <summary>
        /// Provides type specifying and service object checking for <see cref="Require(IServiceProvider, Type, RequireFlags)"/>.
        /// </summary>
        /// <param name="provider">The service provider.</param>
        /// <param name="result">The service object returned.</param>
        /// <param name="flags">Specifying how to retrieve the service.</param>
        /// <returns>The service object.</returns>
        public static bool TryRequire<TService>(this IServiceProvider provider, out TService result, RequireFlags flags = RequireFlags.Optional)
            where TService : class
        {
            result = provider.Require<TService>(flags);
            return result != null;
        }

        public static object RequireNew(this IServiceProvider provider, Type serviceType)
        {
            return provider.Require(serviceType, RequireFlags.New);
        }

        public static TService RequireNew<TService>(this IServiceProvider provider)
            where TService : class
        {
            return (TService)provider.RequireNew(typeof(TService));
        }

        public static IEnumerable<TService> RequireAll<TService>(this IServiceProvider provider, RequireFlags flags = RequireFlags.Optional)
            where TService : class
        {
            return provider.RequireAll(ServiceRequest.Create(typeof(TService), flags))
                    .Select(a => a.Instance)
                    .Distinct()
                    .Cast<TService>();
        }
    }
}
