using System;
using System.Collections.Generic;

namespace Talnovia.ServiceModel;

//--------------------------------------
// Interface describing a service provider
// This defines a collection of services that are made
// available by a given context
public interface IServiceProvider : System.IServiceProvider
{
    IServiceInfo              Require(IServiceRequest request);
    IEnumerable<IServiceInfo> RequireAll(IServiceRequest request);

    IEnumerable<IServiceInfo> LocalServices();
    bool  HasService(IServiceRequest request);
}
