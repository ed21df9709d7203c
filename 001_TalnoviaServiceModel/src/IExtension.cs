namespace Talnovia.ServiceModel;

public interface IExtension
{
    void Bind(object instance);
}

public interface IExtension<TTarget> : IExtension, ITarget<TTarget>
{
    void Bind(TTarget instance);
}
