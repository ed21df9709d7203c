namespace Talnovia.ServiceModel;

/// <summary>
/// Indicates a service handles its own catalog
/// </summary>
public interface ICatalogContainer
{
    ICatalog Catalog { get; set; }
}
