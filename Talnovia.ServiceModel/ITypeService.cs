namespace Talnovia.ServiceModel;

//------------------------------------------
// Marks a service that is provided by a type's context

public interface ITypeService
{
}


public interface ITypeService<T> : ITypeService
{
}
