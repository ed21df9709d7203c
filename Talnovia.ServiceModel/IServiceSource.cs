namespace Talnovia.ServiceModel;

//------------------------------------------
// Where a service comes from: a rule or another source

public interface IServiceSource
{
}
