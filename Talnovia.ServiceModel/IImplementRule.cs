using System;

namespace Talnovia.ServiceModel;

//------------------------------------------
// A base interface for services
// Services are queried to see whether they implement a service type
// Matching instances are cached within the service

public interface IImplementRule : IServiceSource
{
    Type   ServiceType { get; }
    bool   IsMatch(IContext context,              IServiceRequest request);
    object Instance     { get; }
    void   ClearInstance();
    object CreateInstance(IContext context, IServiceRequest request);
    bool   MatchFlags(ImplementFlags flags);
    int    PriorityFor(object       target);
}
