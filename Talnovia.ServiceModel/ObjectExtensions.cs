using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Talnovia.ServiceModel
{
    public static class ObjectExtensions
    {
        public static IEnumerable<T> WithService<T>(this IEnumerable source) where T : class
        {
            foreach (object obj in source)
            {
                if (obj.TryRequire(out T result, RequireFlags.Optional))
                {
                    yield return result;
                }
            }
        }

        public static bool Is<T>(this object obj)
        {
            return Is(obj, typeof(T));
        }

        public static bool Is(this object obj, Type type)
        {
            if (obj == null)
            {
                return false;
            }
            // For local services and global services.
            if (ServiceManager.IsAssignableFromGeneric(type, obj.GetType()))
            {
                return true;
            }

            // For extensions and services
            return ServiceModel.Context.Global.ForObject(obj).HasService(ServiceRequest.Create(type, RequireFlags.None));
        }

        public static bool Is(this object obj, Type[] types)
        {
            foreach (Type type in types)
            {
                if (!obj.Is(type))
                {
                    return false;
                }
            }
            return true;
        }

        // Following overloads should be used anywhere with CAUTION.
        // They are going to distinguish ALL objects: extensions (*) and services (**) (whether which types they are), (* ,**) can be in different contexts.
        // Issue: Ambiguous
        // Solution: Generic parameters as service types.

        /// <summary>
        /// Distinguish ALL objects: extensions or services, return the first matched (whether which types they are) object. 
        /// </summary>
        /// <typeparam name="T">The type that object must be.</typeparam>
        /// <param name="obj">The object to distinguish.</param>
        /// <param name="flags">Specifying how to retrieve the service.</param>
        /// <returns>The service object.</returns>
        public static T Require<T>(this object obj, RequireFlags flags = RequireFlags.None)
        {
            return (T)obj.Require(typeof(T), flags);
        }

        /// <summary>
        /// Distinguish ALL objects: extensions or services, return the first matched object (whether which types they are).
        /// </summary>
        /// <param name="obj">The object to distinguish.</param>
        /// <param name="serviceType">The type that object must be.</param>
        /// <param name="flags">Specifying how to retrieve the service.</param>
        /// <returns>The service object.</returns>
        public static object Require(this object obj, Type serviceType, RequireFlags flags = RequireFlags.None)
        {
            if (obj == null)
            {
                return null;
            }
            // For local services and global services.
            if (serviceType.IsAssignableFrom(obj.GetType()))
            {
                return obj;
            }

            // Only local contexts of extensions
            IContext context = obj.Context();
            return context.Require(serviceType, flags);

        }

        /// <summary>
        /// Distinguish ALL objects: extensions or services, return the first matched object (whether which types they are). 
        /// </summary>
        /// <typeparam name="TService"></typeparam>
        /// <param name="obj">The object to distinguish.</param>
        /// <param name="result">The service(class).</param>
        /// <param name="flags">Specifying how to retrieve the service.</param>
        /// <returns>The service object.</returns>
        public static bool TryRequire<TService>(this object obj, out TService result, RequireFlags flags = RequireFlags.Optional) where TService : class
        {
            if (obj is TService cache)
            {
                result = cache;
                return true;
            }
            else if (obj == null)
            {
                result = null;
                return false;
            }
            return obj.Context().TryRequire(out result, flags);

        }

        public static TService RequireOrImplement<TService>(this object obj, Func<TService> factory, RequireFlags flags = RequireFlags.None) where TService : class
        {
            if (obj is TService svc)
            {
                return svc;
            }
            else if (obj == null || obj.GetType().IsValueType)
            {
                return null;
            }

            return obj.Context().RequireOrImplement(factory, flags);
        }

        /// <summary>
        /// Get the contrainning <see cref="IContext"/> of an object.
        /// 
        /// For extensions:
        ///     If they are contrainning by a context, return it.
        ///     Otherwise return <see cref="System.Type" /> of the contrainned object.
        /// For services:
        ///     If they are global services, return its owner type.
        ///     If they are global services and is ownerd by a object, return the object's context instead.
        /// </summary>
        /// <param name="value">The object to distinguish.</param>
        /// <returns>The contrainning <see cref="IContext"/>.</returns>
        public static IContext Context(this object value)
        {
            if (value == null)
            {
                return null;
            }
            // For extensions.
            if (value is IContext context)
            {
                return context;
            }

            if (value is Type type)
            {
                return ServiceModel.Context.Global.ForType(type);
            }

            // For global services.
            if (value is IServiceObject svc)
            {
                // For local services ||
                // For global services owned by context.
                return svc.LocalContext;
            }

            if (value.GetType().IsValueType)
            {
                return ServiceModel.Context.Global.ForType(value.GetType());
            }
            else
            {
                return ServiceModel.Context.Global.ForObject(value);
            }
        }
    }
}
