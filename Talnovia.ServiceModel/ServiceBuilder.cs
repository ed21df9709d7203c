/*
 * Registers TService implementations in the global catalog for the service type, and binds the
 * service in a given context. Register overloads add entries that hold either an instance or a
 * factory. Use binds the context's service either to a concrete type or to a named catalog entry,
 * and the named entry is looked up each time the factory runs.
 */
namespace Talnovia.ServiceModel;

public readonly struct ServiceBuilder<TService>(IContext context, Type serviceType)
	where TService : class, ICatalogable
{
	/// <summary>
	/// Fetched again on every access, since the struct stores no catalog of its own.
	/// </summary>
	private ICatalog Catalog => Context.Global.CatalogFor(_serviceType);

	private readonly IContext _context     = context;
	private readonly Type     _serviceType = serviceType;

	public void Use(string name)
	{
		var catalog = Catalog;
		// The catalog is fetched once and captured, but the lookup by name runs each time the
		// factory is called.
		_context.Implement<TService>(_serviceType, () => (TService)catalog.Require(name));
	}

	public void Use<TImpl>()
		where TImpl : class, TService, new()
	{
		_context.Implement<TService, TImpl>();
	}

	public ServiceBuilder<TService> Unregister(TService instance)
	{
		Catalog.Unregister(instance);

		return this;
	}

	public ServiceBuilder<TService> Register<TImpl>(string name = null)
		where TImpl : TService, new()
	{
		return Register(typeof(TImpl), name);
	}

	public ServiceBuilder<TService> Register(Type implType, string name = null)
	{
		// Instances come from Activator, so implType needs a public parameterless constructor.
		return Register(implType, () => Context.CreateInstance<TService>(implType), name);
	}

	public ServiceBuilder<TService> Register(TService instance, string name = null)
	{
		if (instance == null)
		{
			throw new ArgumentNullException(nameof(instance));
		}

		Catalog.Register(new CatalogObject(Catalog)
		{
			Instance           = instance,
			Name               = ServiceManager.Name(instance, name),
			ImplementationType = instance.GetType()
		});

		return this;
	}

	public ServiceBuilder<TService> Register(Type implType, Func<TService> factory, string name = null)
	{
		Catalog.Register(new CatalogObject(Catalog)
		{
			Factory            = () => factory(),
			Name               = ServiceManager.Name(implType, name),
			ImplementationType = implType
		});

		return this;
	}

	public ServiceBuilder<TService> Register<TImpl>(Func<TImpl> factory, string name = null)
		where TImpl : class, TService
	{
		return Register(typeof(TImpl), factory, name);
	}
}
