/*
 * A context attached to one object, held weakly. Its rules are its local rules followed by those
 * of every global extension context whose selector matches the target, ordered by priority.
 * RequireAll tries the target itself, stored instances, rules, the type-level context for
 * ITypeService requests, and finally the parent unless that is the global context.
 */
namespace Talnovia.ServiceModel;

public class ObjectContext<TObj> : BaseContext, IObjectContext<TObj> where TObj : class
{
    /// <summary>
    /// Target throws InvalidOperationException once the object has been collected.
    /// </summary>
    private readonly WeakReference<TObj> _target;

    public ObjectContext(TObj instance): base(null)
    {
        _target = new WeakReference<TObj>(instance);
    }
    
    #region Service Provider
    /// <summary>
    /// Extension rules are recomputed on each call and ordered by PriorityFor the target, highest
    /// first, after all local rules.
    /// </summary>
    public override IEnumerable<IImplementRule> Rules()
    {
        // Local Rules
        var localRules = base.Rules();

        // Context Extensions
        var extRules = Context.Global.ExtensionsFor(Target).SelectMany(a => a.Rules()).OrderByDescending(a => a.PriorityFor(Target));

        return localRules.Concat(extRules);
    }
   
    public override IEnumerable<IServiceInfo> LocalServices()
    {
        var localRules = base.LocalServices();

        var extRules = Context.Global.ExtensionsFor(Target).SelectMany(a => a.LocalServices());

        return localRules.Concat(extRules);
    } 
    
    public override IEnumerable<IServiceInfo> RequireAll(IServiceRequest request)
    {
      // Order matters because Require takes the first result.
      return RequireTarget(request).Concat(RequireExistings(request)).Concat(RequireRules(request)).Concat(RequireType(request)).Concat( RequireParent(request));
    }

    protected override IEnumerable<IServiceInfo> RequireParent(IServiceRequest request)
    {
        // Contexts parented directly to the global context do not fall back to it.
        if (ParentContext != null && ParentContext == Context.Global)
            return Enumerable.Empty<IServiceInfo>();
        return base.RequireParent(request);
    }

    protected IEnumerable<IServiceInfo> RequireType(IServiceRequest request)
    {
        // An instance's ITypeService requests are answered by its runtime type's context; a Type
        // target skips this step.
        if (!(Target is Type) && typeof(ITypeService).IsAssignableFrom(request.ServiceType))
        {
            return Context.ForType(Target.GetType()).RequireAll(request);
        }
        return Enumerable.Empty<IServiceInfo>();
    }
    
    /// <summary>
    /// A non-New request matching the target's type gets the target itself; a New request is handed
    /// to the target only if it is an IServiceRequestHandler.
    /// </summary>
    protected IEnumerable<IServiceInfo> RequireTarget(IServiceRequest request)
    {
        if (!request.MatchFlags(RequireFlags.New))
        {
            if (request.MatchService(Target.GetType()))
            {
                yield return new ServiceInfo()
                {
                    Context = this,
                    Instance = Target,
                    ServiceType = Target.GetType()
                };
            }
        }
        else
        {
            var provider = (Target as IServiceRequestHandler);
            if (provider != null)
            {
                var ret = provider.RequireLocal(request);
                if (ret != null)
                    yield return new ServiceInfo() {Context = this, Instance = ret, ServiceType = ret.GetType()};
            }
        }
    }
    #endregion
    
    #region Context
    public TObj Target
    {
        get
        {
            if (_target.TryGetTarget(out var obj))
                return obj;
            throw new InvalidOperationException();
        }
    }

    object IObjectContext.Target => Target;
    #endregion
    
    #region Diagnostics
    public override string Name
    {
        // Type targets and instance targets are labelled differently for diagnostics.
        get { return (Target is Type) ? "Type '" + DiagnosticUtils.FormatType(Target as Type) + "'" : "Object '" + DiagnosticUtils.FormatObject(Target) + "'"; }
    }
    #endregion
}
