/*
 * Registers services on a context by wrapping instances, factories or types in
 * GenericImplementRule objects and passing them to IContext.Implement, and opens fluent
 * ServiceBuilder registrations. Instance registrations are flagged NotFactory, so New requests
 * skip them; factory registrations target object.
 */
namespace Talnovia.ServiceModel;

public static class ContextExtensions
{
    public static ServiceBuilder<TService> ForService<TService>(this IContext ctx) where TService : class, ICatalogable
    {
        return new ServiceBuilder<TService>(ctx, typeof(TService));
    }

    public static ServiceBuilder<ICatalogable> ForService(this IContext ctx, Type type)
    {
        return new ServiceBuilder<ICatalogable>(ctx, type);
    }

    public static void Implement<TService>(this IContext ctx, TService instance)
    {
        // Uses the static type TService as the service type, not the instance's runtime type.
        Implement(ctx, typeof(TService), instance);
    }

    public static void Implement<TService, TInstance>(this IContext ctx) where TInstance : class, TService, new()
    {
        Implement<TInstance>(ctx, typeof(TService), () => new TInstance());
    }

    public static void Implement<TService>(this IContext ctx, Func<TService> factory) where TService : class
    {
        Implement<TService, TService>(ctx, factory);
    }

    public static void Implement<TService, TInstance>(this IContext ctx, Func<TInstance> factory) where TInstance : class, TService
    {
        Implement<TInstance>(ctx, typeof(TService), factory);
    }

    public static void Implement<TService>(this IContext ctx, Type serviceType) where TService : class
    {
        // Each call of the factory constructs serviceType afresh through Context.CreateInstance
        // and casts it to TService.
        Implement<TService>(ctx, () => (TService)Context.CreateInstance(serviceType));
    }

    public static void Implement<TInstance>(this IContext ctx, Type serviceType, Func<TInstance> factory) where TInstance : class
    {
        // The stored factory ignores the context and request it is given.
        ctx.Implement(new GenericImplementRule()
        {
            ServiceType = serviceType,
            Factory = (curCtx, req) => factory(),
            TargetType = typeof(Object)
        });
    }

    public static void Implement(this IContext ctx, Type serviceType, object instance)
    {
        // Throws ArgumentException when the instance is not of serviceType; a null instance fails
        // earlier at GetType.
        if (!serviceType.IsAssignableFrom(instance.GetType()))
            throw new ArgumentException();

        ctx.Implement(new GenericImplementRule()
        {
            ServiceType = serviceType,
            Instance = instance,
            TargetType = typeof(object),
            Flags = ImplementFlags.NotFactory
        });
    }

    public static void ImplementAll(this IContext ctx, object obj)
    {
        // One instance rule per service type that ServiceManager.Services reports; since Implement
        // replaces rules with an equal ServiceType, repeated types overwrite each other.
        foreach (var type in ServiceManager.Services(obj.GetType(), true))
        {
            Implement(ctx, type, obj);
        }
    }

    public static void ImplementAll(this IContext ctx, Type type)
    {
        // One factory from ServiceManager.SharedFactory is passed to every rule registered below.
        var svcFactory = ServiceManager.SharedFactory(() => Context.CreateInstance(type));
        foreach (var sType in ServiceManager.Services(type, true))
        {
            Implement<object>(ctx, sType, svcFactory);
        }
    }

    public static TService RequireOrImplement<TService>(this IContext ctx, Func<TService> factory, RequireFlags flags = RequireFlags.None) where TService : class
    {
        TService ret; 
        // NotTarget excludes rules flagged ImplementTarget, as GenericImplementRule.IsMatch
        // checks. On a miss, the factory result is registered as an instance so later requests
        // find it.
        if(!ctx.TryRequire<TService>(out ret, flags | RequireFlags.NotTarget))
        {
            ret = factory();
            ctx.Implement<TService>(ret);
        }
        return ret;    
    }
}
