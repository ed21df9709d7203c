/*
 * Bridges a System.IServiceProvider: RequireAll asks the provider for the requested type first,
 * then continues with normal rule and parent resolution. Results whose Context is this context,
 * including provider answers, are never cached, so the provider is asked on every Require.
 */
namespace Talnovia.ServiceModel;

public class ServiceProviderContext: UserContext
{
    readonly System.IServiceProvider _serviceProvider;
    public ServiceProviderContext(System.IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }
    protected override bool CanCache(IServiceRequest request, IServiceInfo info)
    {
        if (info?.Context == this)
            return false;
        return base.CanCache(request, info);
    }
    public override IEnumerable<IServiceInfo> RequireAll(IServiceRequest request)
    {
        // A null from the provider just falls through to normal resolution.
        var instance = _serviceProvider.GetService(request.ServiceType);
        if(instance != null)
            yield return new ServiceInfo()
            {
                Instance = instance,
                Context = this,
                ServiceType = request.ServiceType,
                Source = null
            };

        foreach (var svc in base.RequireAll(request))
            yield return svc;
    }
}
