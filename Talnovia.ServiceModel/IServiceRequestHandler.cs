namespace Talnovia.ServiceModel;

//-----------------------------------------------
// Handles a service request

public interface IServiceRequestHandler
{
    object RequireLocal(IServiceRequest request);
}
