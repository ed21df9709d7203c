/*
 * Holds one catalog entry and creates its instance lazily with Factory, replacing an IDisposable2
 * instance once it is disposed and telling the owning catalog about each new instance.
 */
namespace Talnovia.ServiceModel;

public class CatalogObject(ICatalog container) : ICatalogObject
{
	public string Name { get; internal set; }

	public Type ImplementationType { get; internal set; }

	public object Instance { get; internal set; }

	internal Func<object> Factory { get; set; }

	public override bool Equals(object obj)
	{
		if (obj is CatalogObject item)
		{
			return Name == item.Name && Instance == item.Instance;
		}

		return false;
	}

	/// <summary>
	/// Equality compares Name and Instance, but the hash uses only Name, so entries that share a
	/// name land in the same bucket.
	/// </summary>
	public override int GetHashCode()
	{
		var hc = 0;

		if (Name != null)
		{
			hc ^= Name.GetHashCode();
		}

		return hc;
	}

	public object GetOrCreateInstance()
	{
		if (Instance is IDisposable2 d2)
		{
			if (d2.IsDisposed)
			{
				Instance = null;
			}
		}

		if (Instance == null)
		{
			Instance = Factory();

			if (Instance != null)
			{
				container.NotifyNewInstance(Instance, Name);
			}
		}

		return Instance;
	}
}
