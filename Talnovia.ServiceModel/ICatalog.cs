using System.Collections.Generic;

namespace Talnovia.ServiceModel;

//-----------------------------------
// An interface for a catalog
// There will usually be a global one, but you may want
// to make a local one for sub programs in tests

public interface ICatalog
{
    void               Register(ICatalogObject info);
    void               Unregister(object       instance);
    IEnumerable<ICatalogObject> Objects();

    object Require(ICatalogRequest request);
    void   NotifyNewInstance(object instance, string name);
}
