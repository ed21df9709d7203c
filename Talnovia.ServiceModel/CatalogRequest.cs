/*
 * Describes a catalog lookup: in BaseCatalog.Require, a blank Name or a null Type matches any
 * entry.
 */
namespace Talnovia.ServiceModel;

public class CatalogRequest : ICatalogRequest
{
	public string Name { get; set; }

	public Type Type { get; set; }

	public static CatalogRequest FromName(string name) =>
		new() { Name = name };

	public static CatalogRequest FromNameAndType(string name, Type type) =>
		new() { Name = name, Type = type };
}
