namespace Talnovia.ServiceModel;

//------------------------------------------
// Marks an interface as a service (shared or local)

public interface IService
{
}


public interface ILocalService : IService
{
}
