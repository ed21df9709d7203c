/*
 * A data-driven implement rule: its properties supply the service type, an optional fixed
 * instance, a factory and a selector, and IsMatch applies them as checks in turn to decide whether
 * a request is served. A Priority of zero means the priority is derived from the type distance to
 * TargetType. ToString builds diagnostic text.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Talnovia.ServiceModel;

public class GenericImplementRule : IImplementRule, IServiceSource
{
    public int Priority { get; set; }
    public object Instance { get; set; }
    public ServiceFactory<object> Factory { get; set; }
    public ServiceRequestSelector Selector { get; set; }

    public Type ServiceType { get; set; }

    public Type TargetType { get; set; }
    
    public Type ImplementType { get; set; }

    public ImplementFlags Flags { get; set; }
    
    public string Name { get; set; }
    
    public object CreateInstance(IContext context, IServiceRequest request)
    {
        // With no factory the result is null, which BaseContext treats as nothing produced.
        if (Factory == null) return null;
        return Factory(context, request);
    }
    
    public bool IsMatch(IContext context, IServiceRequest request)
    {
        // Breaks into an attached debugger when the implementation type carries
        // DebugBreakAttribute, so matching can be traced.
        if (Debugger.IsAttached && ImplementType != null && ImplementType.GetCustomAttribute<DebugBreakAttribute>() != null)
            Debugger.Break();
        // A New request needs a factory, so instance-only rules and NotFactory rules refuse it.
        if(request.MatchFlags(RequireFlags.New) && (Factory == null || MatchFlags(ImplementFlags.NotFactory)))
            return false;
        // The Reversed flag switches the matching mode passed to the request.
        if(!request.MatchService(ServiceType, Flags.HasFlag(ImplementFlags.Reversed) ? ServiceMatchMode.Reversed : ServiceMatchMode.Default))
            return false;
        if(MatchFlags(ImplementFlags.ImplementTarget) && request.MatchFlags(RequireFlags.NotTarget))
            return false;
        if(Selector != null && !Selector(context, request))
            return false;
        if (request.Filter != null)
        {
            if(!request.Filter(this))
                return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// For example, with Priority 0 and a type distance of 2 from the target's type to TargetType,
    /// the result is -2, so closer targets rank higher in descending order. The target may be a
    /// Type or an instance.
    /// </summary>
    public int PriorityFor(object target)
    {
        if (Priority == 0)
        {
            return -ServiceManager.TypeDistance(target as Type ?? target.GetType(), TargetType ?? typeof(object));     
        }

        return Priority;
    }

    public bool MatchFlags(ImplementFlags flags)
    {
        // Every requested bit must be set; asking for None always matches.
        return (Flags & flags) == flags;
    }
    
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("RULE ");
        if (Name != null)
            builder.Append(" '").Append(Name).Append("'");
        if (ServiceType == null)
            builder.Append(" for ANY");
        else
            builder.Append(" for '").Append(DiagnosticUtils.FormatType(ServiceType)).Append("'");
        // A null TargetType takes the second branch and is formatted by DiagnosticUtils.
        if (TargetType != null && TargetType == typeof(object))
            builder.Append(" target ANY");
        else
            builder.Append(" target '").Append(DiagnosticUtils.FormatType(TargetType)).Append("'");
        if (Flags != ImplementFlags.None)
            builder.Append(" ").Append(Flags);
        return builder.ToString();
    }

    public void ClearInstance()
    {
        Instance = null;
    }
}
