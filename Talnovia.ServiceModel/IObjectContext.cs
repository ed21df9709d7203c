/*
 * A context bound to a target object, optionally typed by TObj.
 */
namespace Talnovia.ServiceModel;

public interface IObjectContext : IContext
{
    object Target { get; }
}


public interface IObjectContext<out TObj> : IObjectContext where TObj : class
{
    new TObj Target { get; }
}
