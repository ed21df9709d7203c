using System;

namespace Talnovia.ServiceModel;

//--------------------------------
// gets attached when a service is attached
// gets detached when a service is detached

public interface IServiceHelper
{
    void Attach(object instance);
    void Detach(object instance);

    Type ServiceType { get; }
}


public interface IServiceHelper<TService>
{
    void Attach(TService instance);
    void Detach(TService instance);
}
