namespace Talnovia.ServiceModel;

//------------------------------------------
// Simple interface to add arguments to ANY object

public interface IArguments
{
    object[] Arguments { get; }
}
