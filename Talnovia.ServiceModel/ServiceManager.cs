/*
 * Static reflection helpers behind service registration. They classify types as services, local or
 * global services, type services or catalogables, by their directly implemented interfaces and
 * their attributes. They also match services to implementations with a generic-aware assignability
 * test, close open generic implementation types from a concrete type's interfaces or ancestors,
 * and derive names and inheritance distances. EnumTypes supplies the ordered walk over a type, its
 * base classes and its interfaces, which the Services, Catalogables and TypeServices queries
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;

namespace Talnovia.ServiceModel
{
    public static class ServiceManager
    {
        /// <summary>
        /// Wraps obj in an ObjectContext closed over obj's runtime type, passing obj to the
        /// constructor. obj must not be null.
        /// </summary>
        internal static IObjectContext CreateObjectContext(object obj)
        {
            return Context.CreateInstance<IObjectContext>(
                        typeof(ObjectContext<>).MakeGenericType(obj.GetType()), obj);
        }

        /// <summary>
        /// For an open generic serviceType, finds the single interface of instanceType that shares
        /// targetType's generic definition and reuses its type arguments. For example, S&lt;&gt;
        /// with target IRepo&lt;&gt; and an instance implementing IRepo&lt;Order&gt; gives
        /// S&lt;Order&gt;. Single throws when there are zero or several such interfaces. Closed or
        /// non-generic service types are returned unchanged.
        /// </summary>
        public static Type CreateGenericService(Type serviceType, Type targetType, Type instanceType)
        {
            if (serviceType.IsGenericType && !serviceType.IsConstructedGenericType)
            {
                Type targetGeneric = targetType.GetGenericTypeDefinition();
                Type targetSelected = instanceType
                        .GetInterfaces()
                        .Single(a => a.IsGenericType && a.GetGenericTypeDefinition() == targetGeneric);
                return serviceType.MakeGenericType(targetSelected.GetGenericArguments());
            }
            else
            {
                return serviceType;
            }
        }

        internal static bool IsMatch(Type serviceType, Type implementationType, ServiceMatchMode mode)
        {
            switch (mode)
            {
                case ServiceMatchMode.Default:
                case ServiceMatchMode.Assignable:
                    // In these modes, a missing type on either side counts as a match.
                    if (serviceType == null || implementationType == null)
                    {
                        return true;
                    }
                    else
                    {
                        // Implementations with unbound generic parameters are compared by generic
                        // definition, because plain assignability fails for open types.
                        return implementationType.ContainsGenericParameters
                            ? serviceType.IsAssignableFromGeneric(implementationType)
                            : serviceType.IsAssignableFrom(implementationType);
                    }
                case ServiceMatchMode.Strict:
                    return serviceType == implementationType;
                case ServiceMatchMode.Similar:
                    throw new NotSupportedException();
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Tries plain assignability first, then, for a generic type, a match on the generic
        /// definition alone, ignoring type arguments. IEnumerable&lt;int&gt; accepts
        /// List&lt;string&gt; this way, because List&lt;string&gt; implements
        /// IEnumerable&lt;string&gt;. Base classes of fromType are checked only through
        /// IsAssignableFrom, not by definition.
        /// </summary>
        public static bool IsAssignableFromGeneric(this Type type, Type fromType)
        {
            if (type.IsAssignableFrom(fromType))
            {
                return true;
            }

            if (type.IsGenericType)
            {
                Type genericType = type.GetGenericTypeDefinition();
                if (fromType.IsGenericType && fromType.GetGenericTypeDefinition() == genericType)
                {
                    return true;
                }

                if (fromType.GetInterfaces().Any(a => a.IsGenericType && a.GetGenericTypeDefinition() == genericType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only the interfaces that no other implemented interface already inherits. For
        /// List&lt;T&gt;, ICollection&lt;T&gt; is dropped because IList&lt;T&gt; extends it.
        /// </summary>
        public static IEnumerable<Type> GetDirectInterfaces(this Type type)
        {
            HashSet<Type> temp = new HashSet<Type>();
            foreach (Type iface in type.GetInterfaces())
            {
                temp.Add(iface);
            }

            foreach (Type iface1 in type.GetInterfaces())
            {
                foreach (Type iface2 in iface1.GetInterfaces())
                {
                    temp.Remove(iface2);
                }
            }

            return temp;
        }

        /// <summary>
        /// Counts base-class steps from type up to baseType, comparing generic types by definition.
        /// For an interface baseType it stops at the first class whose interfaces include it. With
        /// C : B : A, TypeDistance(C, A) is 2 and TypeDistance(C, C) is 0. If baseType is never
        /// reached, the loop runs until the chain ends and returns the number of classes in it,
        /// object included.
        /// </summary>
        public static int TypeDistance(Type type, Type baseType)
        {
            int distance = 0;
            Type curType = type;

            if (baseType.IsGenericType)
            {
                baseType = baseType.GetGenericTypeDefinition();
            }

            while (curType != null && (curType.IsGenericType ? curType.GetGenericTypeDefinition() : curType) != baseType)
            {
                if (curType.IsGenericType)
                {
                    curType = curType.GetGenericTypeDefinition();
                }

                if (baseType.IsInterface 
                    && curType.GetInterfaces()
                    .Select(a => a.IsGenericType ? a.GetGenericTypeDefinition() : a)
                    .Contains(baseType))
                {
                    // Found if baseType is an interface.
                    break;
                }
                ++distance;
                curType = curType.BaseType;
            }
            return distance;
        }

        /// <summary>
        /// Returns a factory that calls the original once and then keeps returning the same
        /// instance. The lock on the original delegate serializes concurrent first calls. A null
        /// result is not cached, so the original is called again next time.
        /// </summary>
        public static Func<T> SharedFactory<T>(Func<T> factory) where T : class
        {
            T instance = null;
            return () =>
            {
                lock (factory)
                {
                    if (instance == null)
                    {
                        instance = factory();
                    }
                    return instance;
                }
            };
        }

        /// <summary>
        /// A type is local when ILocalService is among its direct interfaces, or when any
        /// ServiceAttribute, inherited ones included, declares local usage.
        /// </summary>
        public static bool IsLocalService(Type type)
        {
            if (type.GetDirectInterfaces().Contains(typeof(ILocalService)))
            {
                return true;
            }

            return type.GetCustomAttributes<ServiceAttribute>(true).Any(a => a.Usage == ServiceUsage.Local);
        }

        public static bool IsGlobalService(Type type)
        {
            if (IsService(type))
            {
                return type.GetCustomAttributes<ServiceAttribute>(true).Any(a => a.Usage == ServiceUsage.Global);
            }
            return false;
        }

        public static bool IsService(Type type)
        {
            if (type == typeof(ILocalService))
            {
                return false;
            }

            return type.GetDirectInterfaces().Any(a => a == typeof(IService) || a == typeof(ILocalService));
        }

        public static bool IsTypeService(Type type)
        {
            return type.GetDirectInterfaces().Any(a => a.IsGenericType && a.GetGenericTypeDefinition() == typeof(ITypeService<>));
        }

        public static bool IsCatalogable(Type type)
        {
            return type.GetDirectInterfaces().Contains(typeof(ICatalogable));
        }

        /// <summary>
        /// Resolution order: a non-blank curName, then a non-null INamed.Name, then the type-based
        /// rules below.
        /// </summary>
        public static string Name(object obj, string curName = null)
        {
            if (!string.IsNullOrWhiteSpace(curName))
            {
                return curName;
            }

            if (obj is INamed named && named.Name != null)
            {
                return named.Name;
            }

            return Name(obj.GetType(), curName);
        }

        public static string Name(Type objType, string curName = null, string suffix = null)
        {
            if (!string.IsNullOrWhiteSpace(curName))
            {
                return curName;
            }

            // A non-blank CatalogableAttribute name wins over the class name. Otherwise a matching
            // suffix is cut off, so OrderService with suffix Service gives Order.
            string name = objType.GetCustomAttributes<CatalogableAttribute>(true)
                .Select(a => a.Name).Where(a => !string.IsNullOrWhiteSpace(a)).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
            if (!string.IsNullOrWhiteSpace(suffix) && objType.Name.EndsWith(suffix))
            {
                return objType.Name.Substring(0, objType.Name.Length - suffix.Length);
            }

            return objType.Name;
        }

        /// <summary>
        /// Closes a generic serviceType with the first generic argument of whichever type shares
        /// targetType's generic definition, checking genericParameter, then its base classes, then
        /// its interfaces. For example, S&lt;&gt; with target IList&lt;&gt; and List&lt;int&gt;
        /// gives S&lt;int&gt;. Non-generic services are returned unchanged. If nothing matches, or
        /// the target or parameter is not generic, it throws NotSupportedException.
        /// </summary>
        public static Type CreateType(Type serviceType, Type targetType, Type genericParameter)
        {
            if (!serviceType.IsGenericType)
            {
                return serviceType;
            }

            if (targetType.IsGenericType)
            {
                Type targetGeneric = targetType.GetGenericTypeDefinition();

                if (genericParameter.IsGenericType)
                {
                    foreach (Type type in EnumTypes(genericParameter, true, true, true)
                        .Where(a => a.IsGenericType))
                    {
                        if (type.GetGenericTypeDefinition() == targetGeneric)
                        {
                            Type genericArg = type.GetGenericArguments()[0];
                            return serviceType.MakeGenericType(genericArg);
                        }
                    }
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// ServiceAttribute takes precedence over ExtensionAttribute; with neither, the usage is
        /// None.
        /// </summary>
        public static ServiceUsage Usage(Type type)
        {
            ServiceAttribute attr = type.GetCustomAttribute<ServiceAttribute>(true);
            if (attr != null)
            {
                return attr.Usage;
            }

            ExtensionAttribute attrExt = type.GetCustomAttribute<ExtensionAttribute>(true);
            if (attrExt != null)
            {
                return attrExt.Usage;
            }

            return ServiceUsage.None;
        }

        /// <summary>
        /// Lazily yields the type itself when its kind is requested, then each base class up to
        /// object, then every interface from GetInterfaces. Callers such as CreateType take the
        /// first match, so this order matters.
        /// </summary>
        public static IEnumerable<Type> EnumTypes(Type type, bool includeSelf, bool includeClass, bool includeInterfaces)
        {
            if (includeSelf)
            {
                if ((type.IsInterface && includeInterfaces) || (!type.IsInterface && includeClass))
                {
                    yield return type;
                }
            }

            if (includeClass)
            {
                Type curType = type.BaseType;
                while (curType != null)
                {
                    yield return curType;
                    curType = curType.BaseType;
                }
            }

            if (includeInterfaces)
            {
                foreach (Type iface in type.GetInterfaces())
                {
                    yield return iface;
                }
            }
        }

        /// <summary>
        /// With onlyInterfaces true, classes are excluded, and so is the type itself unless it is
        /// an interface.
        /// </summary>
        public static IEnumerable<Type> Services(Type type, bool onlyInterfaces = true)
        {
            return EnumTypes(type, true, !onlyInterfaces, true).Where(IsService);
        }

        public static IEnumerable<Type> Catalogables(Type type, bool onlyInterfaces = true)
        {
            return EnumTypes(type, true, !onlyInterfaces, true).Where(IsCatalogable);
        }

        public static IEnumerable<Type> TypeServices(Type type, bool onlyInterfaces = true)
        {
            return EnumTypes(type, true, !onlyInterfaces, true).Where(IsTypeService);
        }

        /// <summary>
        /// Affects only service objects that have a local context. An existing parent other than
        /// the global context is kept unless replace is true.
        /// </summary>
        public static void SetParentContext(object obj, IContext value, bool replace)
        {
            if (obj is IServiceObject svc && svc.LocalContext != null)
            {
                if (replace || svc.LocalContext.ParentContext == null || svc.LocalContext.ParentContext == Context.Global)
                {
                    svc.LocalContext.ParentContext = value;
                }
            }
        }

        public static IGlobalContext GlobalContext { get; set; }
    }
}
