namespace Talnovia.ServiceModel;

//--------------------------------------------
// Function definition for a service creation function
public delegate TService ServiceFactory<out TService>(IContext context, IServiceRequest request);
