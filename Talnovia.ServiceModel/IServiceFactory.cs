namespace Talnovia.ServiceModel;

//--------------------------------------------
// Define an interface for objects - ie they build their service
// and or dependency - however they need to be registered against
// the type
public interface IServiceFactory
{
    object CreateInstance(IContext context, IServiceRequest request);
}


public interface IServiceFactory<TService> where TService : class
{
    TService CreateInstance(IContext context, IServiceRequest request);
}
