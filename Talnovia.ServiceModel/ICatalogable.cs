namespace Talnovia.ServiceModel;

//------------------------------------------
// Marks a service whose implementations are kept in a catalog by name

public interface ICatalogable
{
}
