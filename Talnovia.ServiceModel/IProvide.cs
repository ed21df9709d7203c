namespace Talnovia.ServiceModel;

//--------------------------------------------------
// An interface to provide a typed service

public interface IProvide<TService>
{
    TService Instance { get; }
}
