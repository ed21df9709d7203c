/*
 * Describes a service through its context, service type, instance and the IServiceSource behind
 * it.
 */
using System;

namespace Talnovia.ServiceModel;

//--------------------------------------------------------------------
// Interface for constructing a service object
public interface IServiceInfo
{
    IContext      Context     { get; }
    Type          ServiceType { get; }
    object        Instance    { get; }
    IServiceSource Source      { get; }
}
