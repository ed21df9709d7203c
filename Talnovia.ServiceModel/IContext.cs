using System;
using System.Collections.Generic;

namespace Talnovia.ServiceModel;

//--------------------------------------------------
// A context manages a set of objects, including implement rules
// local objects are disposed when the context is disposed
//
// In normal use only the root context will be a service provider
// It will only allocate IServiceInfo objects when required as parents
// are defined by selector rules and objects can create their own context as needed

public interface IContext : IServiceProvider, INamed, IDisposable
{
    void DisposeService(object        instance);
    void Implement(IImplementRule     rule);
    void InitServices();
    void Reset();

    IEnumerable<IImplementRule> Rules();
    IContext                    ParentContext { get; set; }
}
