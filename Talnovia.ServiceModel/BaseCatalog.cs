/*
 * Keeps a set of catalog entries for T, each holding an instance or a factory, and returns the
 * first entry that matches a request's name and type. Register skips an entry whose instance, or
 * whose implementation type for factory entries, is already present. OnNewInstance is called for
 * registered instances, and also through ICatalog.NotifyNewInstance for instances that entries
 * create later.
 */
namespace Talnovia.ServiceModel;

public class BaseCatalog<T> : ICatalog where T : class
{
	public BaseCatalog()
	{
		// Binds this catalog as the ICatalog implementation in the global object context of T.
		Context.ForType<T>().Implement<ICatalog>(this);
	}

	private HashSet<ICatalogObject> _objects;

	public object Require(ICatalogRequest request)
	{
		if (_objects == null)
		{
			return null;
		}

		foreach (var info in _objects)
		{
			// A blank name matches any entry, and the set's enumeration order decides which match
			// wins.
			if (string.IsNullOrWhiteSpace(request.Name) || request.Name == info.Name)
			{
				if (request.Type == null || request.Type.IsAssignableFrom(info.ImplementationType))
				{
					return info.GetOrCreateInstance();
				}
			}
		}

		return null;
	}

	protected virtual void OnNewInstance(T instance, string name) { }

	public IEnumerable<ICatalogObject> Objects()
	{
		if (_objects == null)
		{
			return Enumerable.Empty<ICatalogObject>();
		}

		return _objects;
	}

	public void Register(ICatalogObject info)
	{
		if (info.ImplementationType != null && info.ImplementationType.IsInterface)
		{
			throw new ArgumentException(
				$"Implementation type {info.ImplementationType} can't be an interface.");
		}

		if (info.Instance != null)
		{
			if (!typeof(T).IsAssignableFrom(info.Instance.GetType()))
			{
				throw new ArgumentException();
			}
		}

		_objects ??= [ ];

		if ((from a in _objects
			 where (info.Instance != null && a.Instance == info.Instance)
				   || (info.Instance == null && info.ImplementationType != null && a.ImplementationType == info.ImplementationType)
			 select a).Any())
		{
			return;
		}

		_objects.Add(info);

		if (info.Instance != null)
		{
			OnNewInstance((T)info.Instance, info.Name);
		}
	}

	public void Unregister(object instance)
	{
		if (_objects != null)
		{
			var info = (from a in _objects
						where a.Instance == instance
						select a).FirstOrDefault();

			if (info != null)
			{
				_objects.Remove(info);
			}
		}
	}

	void ICatalog.NotifyNewInstance(object instance, string name)
	{
		OnNewInstance((T)instance, name);
	}
}
