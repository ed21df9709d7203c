/*
 * Extension methods on IGlobalContext that look up the contexts of types and objects and start
 * registration builders that attach implementations to them. Type predicates are wrapped into
 * object predicates that first check that the candidate is a Type, so types and ordinary objects
 * share one ContextFor mechanism. ExtendTypeBy and ExtendBy scan a class for ITypeService<> or
 * IExtension<> interfaces, or for a one-argument constructor, and register one factory per match.
 * Both throw when nothing was registered; the factories run later, once per matched type or
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Talnovia.ServiceModel
{
    public static class GlobalExtensions
    {
		public static ICatalog CatalogFor<TService>(this IGlobalContext ctx) where TService : class, ICatalogable
		{
            // Resolves the ICatalog held by the context of TService's type.
            return ctx.ForType<TService>().Require<ICatalog>();
		}

		public static ICatalog CatalogFor(this IGlobalContext ctx, Type serviceType)
		{
            return ctx.ForType(serviceType).Require<ICatalog>();
		}

        public static IObjectContext<Type> ForType<T>(this IGlobalContext ctx)
        {
            return ctx.ForType(typeof(T));
        }

        public static IObjectContext<Type> ForType(this IGlobalContext ctx, Type type)
        {
            return ctx.ContextFor<Type>(type);
        }

        [DebuggerStepThrough]
        public static IObjectContext<TObj> ForObject<TObj>(this IGlobalContext ctx, TObj obj)
            where TObj : class
        {
            return ctx.ContextFor<TObj>(obj);
        }

        public static ObjectContextBuilder<Type> ExtendAnyType(this IGlobalContext ctx)
        {
            return ctx.ExtendType(t => true);
        }

        public static ObjectContextBuilder<Type> ExtendType<T>(this IGlobalContext ctx)
        {
            return ctx.ExtendType(typeof(T));
        }

        public static ObjectContextBuilder<Type> ExtendType(this IGlobalContext ctx, Type type)
        {
            // Matches the given type and any type related to it by assignment or by a shared
            // generic definition, so ExtendType(typeof(IList<>)) also accepts List<int>.
            return ctx.ExtendType(type, t => ServiceManager.IsAssignableFromGeneric(type, t));
        }

        public static ObjectContextBuilder<Type> ExtendType(this IGlobalContext ctx, Expression<TypeSelector> selector)
        {
            return ctx.ExtendType(null, selector);
        }

        public static ObjectContextBuilder<Type> ExtendType(this IGlobalContext ctx, Type targetType, Expression<TypeSelector> selector)
        {
            // Rewrites the Type predicate into the object predicate obj is Type &&
            // selector((Type)obj). AndAlso short-circuits, so the cast never runs on a non-Type
            // object; such objects simply fail the match.
            var objParam = Expression.Parameter(typeof(object), "obj");
            Expression<ObjectSelector> newSelector = Expression.Lambda<ObjectSelector>(
                Expression.AndAlso(
                    Expression.TypeIs(objParam, typeof(Type)),
                    Expression.Invoke(selector, Expression.Convert(objParam, typeof(Type)))),
                objParam);

            // The combined predicate keys the context that the builder configures, and targetType,
            // possibly null, is passed to the builder alongside it.
            var objCtx = ctx.ContextFor(newSelector);
            return new ObjectContextBuilder<Type>(objCtx, targetType);
        }

        public static ObjectContextBuilder<TObj> Extend<TObj>(this IGlobalContext ctx, Type targetType, Expression<ObjectSelector> selector)
            where TObj : class
        {
            var obj = ctx.ContextFor(selector);
            return new ObjectContextBuilder<TObj>(obj, targetType);
        }

        public static ObjectContextBuilder<TObj> Extend<TObj>(this IGlobalContext ctx)
            where TObj : class
        {
            return ctx.Extend<TObj>(typeof(TObj));
        }

        public static ObjectContextBuilder<object> ExtendAnyObject(this IGlobalContext ctx)
        {
            return ctx.Extend<object>(typeof(object), a => true);
        }

        public static ObjectContextBuilder<TObj> Extend<TObj>(this IGlobalContext ctx, Type objType)
             where TObj : class
        {
            // Tests each candidate's runtime type, so a subclass, or an implementation of a
            // generic definition such as List<int> for IList<>, is accepted.
            return ctx.Extend<TObj>(objType, a => ServiceManager.IsAssignableFromGeneric(objType, a.GetType()));
        }

        /// <summary>
        /// Registers one type-level service per ITypeService&lt;&gt; interface found among
        /// extensionType's interfaces, or on extensionType itself when it is an interface, and
        /// throws ArgumentException if none was registered.
        /// </summary>
        public static void ExtendTypeBy(this IGlobalContext ctx, Type extensionType)
        {
            bool applied = false;

            // Pauses an attached debugger when the extension class carries DebugBreakAttribute.
            if (Debugger.IsAttached && extensionType.GetCustomAttribute<DebugBreakAttribute>() != null)
            {
                Debugger.Break();
            }
            // Uses the first non-zero Priority among the class's TypeServiceAttribute instances,
            // or 0 if there is none. Every registration made below gets this priority.
            int priority = extensionType.GetCustomAttributes<TypeServiceAttribute>(true)
                .FirstOrDefault(a => a.Priority != 0)?.Priority ?? 0;
            IEnumerable<Type> typeServices = ServiceManager.TypeServices(extensionType);

            foreach (Type typeService in typeServices)
            {
                // An attribute on the interface can redirect the registered service type;
                // otherwise the interface itself is the service.
                Type serviceType = typeService.GetCustomAttributes<TypeServiceAttribute>(true)
                    .FirstOrDefault(a => a.TargetService != null)?.TargetService ?? typeService;

                // The first generic argument of ITypeService<> is what the service applies to:
                // either a concrete type or a generic parameter of an open extension class.
                Type typeServiceTarget = typeService.GetGenericArguments()[0];

                // Open case, such as a class X<T> implementing ITypeService<T>: the constraints on
                // T are turned into the selector.
                if (typeServiceTarget.IsGenericParameter)
                {
                    Type[] constr = typeServiceTarget.GetGenericParameterConstraints();
                    // The factory below closes the extension class with exactly one type argument,
                    // so classes with more generic parameters are skipped, as are parameters with
                    // more than one type constraint.
                    if (typeServiceTarget.ReflectedType.GetGenericArguments().Length > 1)
                    {
                        continue;
                    }
                    if (constr.Length > 1)
                    {
                        continue;
                    }

                    bool isReference = (typeServiceTarget.GenericParameterAttributes & 
                        GenericParameterAttributes.ReferenceTypeConstraint) != 0;

                    Expression<TypeSelector> selector;
                    // With no type constraint only the class constraint matters: every type, or
                    // every reference type, matches, and no target type is recorded.
                    if (constr.Length == 0)
                    {
                        if (isReference)
                        {
                            selector = t => t.IsValueType == false;
                        }
                        else
                        {
                            selector = t => true;
                        }
                        typeServiceTarget = null;
                    }
                    else
                    {
                        if (isReference)
                        {
                            // With one constraint C, a type matches when it is assignable to C,
                            // and also when it is a reference type if that is required. C becomes
                            // the builder's target type.
                            selector = t => t.IsValueType == false && constr[0].IsAssignableFrom(t);
                        }
                        else
                        {
                            selector = t => constr[0].IsAssignableFrom(t);
                        }
                        typeServiceTarget = constr[0];
                    }

                    ctx.ExtendType(typeServiceTarget, selector)
                        .Implement(serviceType)
                        .Use(curType =>
                        {
                            // Closes the extension class over the matched type, so X<> with
                            // Customer gives X<Customer>.
                            Type serviceImplType = extensionType.MakeGenericType(curType);
                            // A service can only be created in a global context.
                            return Context.CreateInstance(serviceImplType);
                        })
                        .Priority(priority)
                        .ProvideBy(extensionType);
                }
                else
                {
                    // Concrete target: any type generically assignable to it matches, and
                    // CreateType picks the type argument from the matched type's related generic
                    // ancestor.
                    ctx.ExtendType(typeServiceTarget)
                        .Implement(serviceType)
                        .Use(curType =>
                        {
                            Type serviceImplType = ServiceManager.CreateType(extensionType, typeServiceTarget, curType);
                            // A service can only be created in a global context.
                            return Context.CreateInstance(serviceImplType);
                        })
                        .Priority(priority)
                        .ProvideBy(extensionType);
                }

                applied = true;
            }

            if (!applied)
            {
                throw new ArgumentException($"Type '{extensionType}' don't contains any type service.");
            }
        }

        /// <summary>
        /// Registers an extension for each IExtension&lt;T&gt; interface that extensionType
        /// implements. If there is none, it falls back to the first public constructor taking a
        /// single class-typed argument, and it throws ArgumentException when neither exists.
        /// </summary>
        public static void ExtendBy(this IGlobalContext ctx, Type extensionType)
        {
            IEnumerable<Type> extensions = extensionType.GetInterfaces().Where(a => a.IsGenericType && a.GetGenericTypeDefinition() == typeof(IExtension<>));
            bool applied = false;
            foreach (Type extension in extensions)
            {
                Type targetType = extension.GetGenericArguments()[0];
                // Each factory call builds a new extension for the given instance: an open
                // extensionType is closed over the generic interface the instance implements, and
                // the extension is then bound to it. The registration is flagged IsExtension.
                Context.Extend(targetType)
                    .Implement(extensionType)
                    .Use(instance =>
                    {
                        var ext = (IExtension)Context.CreateInstance(ServiceManager.CreateGenericService(extensionType, targetType, instance.GetType()));
                        ext.Bind(instance);
                        return ext;
                    }).ProvideBy(extensionType).FlagAs(ImplementFlags.IsExtension);
                applied = true;
            }

            if (!applied)
            {
                foreach(ConstructorInfo con in extensionType.GetConstructors())
                {
                    ParameterInfo[] cArgs = con.GetParameters();
                    // Fallback: the constructor's one class parameter is taken as the extended
                    // type, and the instance is passed straight to the constructor instead of
                    // through Bind.
                    if(cArgs.Length == 1 && cArgs[0].ParameterType.IsClass)
                    {
                        Context.Extend(cArgs[0].ParameterType)
                            .Implement(extensionType)
                            .Use(instance => Context.CreateInstance(ServiceManager.CreateGenericService(extensionType, cArgs[0].ParameterType, instance.GetType()), instance))
                            .ProvideBy(extensionType)
                            .FlagAs(ImplementFlags.IsExtension);
                        applied = true;
                        break;
                    }
                }
            }

            if (!applied)
            {
                throw new ArgumentException($"Type '{extensionType}' don't contains any extension.");
            }
        }
    }
}
