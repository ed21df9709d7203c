using System;

namespace Talnovia.ServiceModel;

//--------------------------------------------------------

/// <summary>
/// Marks a type as catalogable, so it can be loaded into the global catalog
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class CatalogableAttribute : Attribute
{
    public CatalogableAttribute()
    {
    }

    public CatalogableAttribute(string name)
    {
        Name = name;
    }

    public CatalogableAttribute(string name, Type serviceType)
    {
        Name        = name;
        ServiceType = serviceType;
    }

    public Type ServiceType { get; }
    public string Name { get; }
}
