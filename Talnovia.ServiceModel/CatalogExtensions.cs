/*
 * Shortcuts over ICatalog.Require that build name-based requests, plus projections of catalog
 * object sequences to names, types and created instances.
 */
namespace Talnovia.ServiceModel;

public static class CatalogExtensions
{
    public static TService Require<TService>(this ICatalog catalog, string name)
    {
        // The cast throws when the result is not a TService.
        return (TService)catalog.Require(CatalogRequest.FromNameAndType(name, typeof(TService)));
    }
    public static object Require(this ICatalog catalog, string name)
    {
        return catalog.Require(CatalogRequest.FromName(name));
    }
    
    public static IEnumerable<string> Names(this IEnumerable<ICatalogObject> objects)
    {
        return objects.Select(a => a.Name);
    }
    public static IEnumerable<Type> Types(this IEnumerable<ICatalogObject> objects)
    {
        return objects.Select(a => a.ImplementationType);
    }
    public static IEnumerable<TInstance> InstancesOf<TInstance>(this IEnumerable<ICatalogObject> objects)
    {
        // Instances are created or fetched for every object, and those that are not TInstance are
        // dropped.
        return objects.Select(a => a.GetOrCreateInstance()).OfType<TInstance>().Where(a => a != null);
    }
}
