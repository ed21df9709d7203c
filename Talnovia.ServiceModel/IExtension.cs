/*
 * Extensions bind to a target object, either untyped or typed by TTarget.
 */
namespace Talnovia.ServiceModel;

public interface IExtension
{
    void Bind(object instance);
}

public interface IExtension<TTarget> : IExtension, IProvide<TTarget>
{
    void Bind(TTarget instance);
}
