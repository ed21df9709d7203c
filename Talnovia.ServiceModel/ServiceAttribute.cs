using System;

namespace Talnovia.ServiceModel;

//--------------------------------------------------------
// Indicates whether an attached service is to be reused or if the assigned service
// is to be used with this instance

public enum ServiceUsage
{
    None,
    Local,
    Global
}

/// <summary>
/// Marks a class or interface as being usable as a "service" (either local or shared)
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class ServiceAttribute : Attribute
{
    public ServiceAttribute()
    {
    }

    public ServiceAttribute(ServiceUsage usage)
    {
        Usage = usage;
    }

    public ServiceUsage Usage { get; }
}
