using System;

namespace Talnovia.ServiceModel;

//-------------------------------------------
// Interface describing a filter

public interface ICatalogRequest
{
    string Name { get; }
    Type   Type { get; }
}
