using System;

namespace Talnovia.ServiceModel;

//----------------------------------------
// Object describes an implementation
// The consumer determines if I implement the relevant actions

public interface ICatalogObject
{
    string Name { get; }

    Type   ImplementationType { get; }
    object Instance            { get; }

    object GetOrCreateInstance();
}
