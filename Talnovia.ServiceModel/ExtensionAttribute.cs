using System;

namespace Talnovia.ServiceModel;

/// <summary>
/// Marks a service as being usable as an extension, ie existence or non-existence as a service
/// changes behaviour of the target
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class ExtensionAttribute : Attribute
{
    public ExtensionAttribute()
    {
    }

    public ExtensionAttribute(ServiceUsage usage)
    {
        Usage = usage;
    }

    public ServiceUsage Usage { get; }
}
