namespace Talnovia.ServiceModel;

//------------------------------------------
// An object that implements services so
// can query and provide services

public interface IServiceObject : IServiceRequestHandler
{
    void                InitServices();
    IObjectContext      LocalContext { get; set; }
}
