using System;

namespace Talnovia.ServiceModel;

//------------------------------------------
// Describes the basic details of a service
// As requested.

public interface IServiceRequest
{
    Type                   ServiceType { get; set; }
    Func<IImplementRule, bool> Filter      { get; set; }

    bool MatchService(Type implementationType, ServiceMatchMode mode = ServiceMatchMode.Default);
    bool MatchFlags(RequireFlags flags);
}
