/*
 * Routes service calls to the innermost entered context, or to the global context when none is
 * entered. Entered contexts sit on an AsyncLocal immutable stack, so each async flow sees its own
 * nesting, and a push in one flow doesn't leak into others. Enter links the new context to the
 * current one as its parent before pushing it. Exit clears that link and pops, so Enter and Exit
 * calls must be paired in last-in-first-out order.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Talnovia.ServiceModel;

public static class Context
{
	/// <summary>
	/// The static constructor runs before the first member access, so global services are
	/// initialized before any call is routed.
	/// </summary>
	static Context()
	{
		Global.InitServices();
	}

	/// <summary>
	/// Enter and Exit replace the AsyncLocal value with a new stack instead of mutating it, so a
	/// child flow that captured the old stack keeps it unchanged.
	/// </summary>
	private static readonly AsyncLocal<ImmutableStack<IContext>> _stack = new();

	/// <summary>
	/// In a fresh flow the value is unset and reads as empty, so Current falls back to Global.
	/// </summary>
	private static ImmutableStack<IContext> Stack => _stack.Value ?? ImmutableStack<IContext>.Empty;

	public static ContextScope NewScope() => new(new UserContext());

	public static IContext Current => Stack.IsEmpty ? Global : Stack.Peek();

	public static void Enter(IContext context)
	{
		ArgumentNullException.ThrowIfNull(context);

		// The parent is assigned before InitServices runs, so the context already has
		// ParentContext set while it initializes.
		context.ParentContext = Current;
		context.InitServices();
		
		_stack.Value = Stack.Push(context);
	}

	public static void Exit(IContext context)
	{
		ArgumentNullException.ThrowIfNull(context);

		context.ParentContext = null;
		
		// Pop removes the top entry, whichever context was passed in, and ImmutableStack.Pop
		// throws on an empty stack, so an Exit with no matching Enter fails.
		_stack.Value = Stack.Pop();
	}

	public static ServiceBuilder<T> ForService<T>() where T : class, IService, ICatalogable => Current.ForService<T>();

	public static ServiceBuilder<ICatalogable> ForService(Type type) => Current.ForService(type);

	/// <summary>
	/// Type and object extension points always target Global, whatever context is currently
	/// entered.
	/// </summary>
	public static IObjectContext<Type> ForType<T>()    => Global.ForType<T>();
	public static IObjectContext<Type> ForType(Type type) => Global.ForType(type);

	public static ObjectContextBuilder<Type> ExtendAnyType()    => Global.ExtendAnyType();
	public static ObjectContextBuilder<Type> ExtendType<T>()    => Global.ExtendType<T>();
	public static ObjectContextBuilder<Type> ExtendType(Type type) => Global.ExtendType(type);
	public static ObjectContextBuilder<Type> ExtendType(Expression<TypeSelector> selector) => Global.ExtendType(selector);

	public static ObjectContextBuilder<Type> ExtendType(Type type, Expression<TypeSelector> selector) =>
		Global.ExtendType(type, selector);

	public static IObjectContext<TObj> ForObject<TObj>(TObj obj) where TObj : class => Global.ForObject(obj);

	public static ObjectContextBuilder<object> ExtendAnyObject() => Global.ExtendAnyObject();

	public static ObjectContextBuilder<TObj> Extend<TObj>() where TObj : class => Global.Extend<TObj>();

	public static ObjectContextBuilder<object> Extend(Type objType) => Global.Extend<object>(objType);
	public static ObjectContextBuilder<TObj> Extend<TObj>(Type objType) where TObj : class => Global.Extend<TObj>(objType);

	public static ObjectContextBuilder<object> Extend(Expression<ObjectSelector> selector) =>
		Global.Extend<object>(typeof(object), selector);

	public static ObjectContextBuilder<TObj> Extend<TObj>(Expression<ObjectSelector> selector) where TObj : class =>
		Global.Extend<TObj>(typeof(TObj), selector);

	public static void ExtendBy(Type extensionType) => Global.ExtendBy(extensionType);

	public static TService Require<TService>(RequireFlags flags = RequireFlags.None) where TService : class =>
		Current.Require<TService>(flags);

	public static object Require(Type serviceType, RequireFlags flags = RequireFlags.None) => Current.Require(serviceType, flags);

	public static TResult Require<TResult>(Type serviceType, RequireFlags flags = RequireFlags.None) =>
		Current.Require<TResult>(serviceType, flags);

	/// <summary>
	/// TryRequire defaults to Optional, while Require defaults to None.
	/// </summary>
	public static bool TryRequire<TService>(
		out TService         result,
		RequireFlags flags = RequireFlags.Optional) where TService : class => Current.TryRequire(out result, flags);

	public static object RequireNew(Type    serviceType) => Current.RequireNew(serviceType);
	public static TService RequireNew<TService>() where TService : class => Current.RequireNew<TService>();

	/// <summary>
	/// Like TryRequire, RequireAll defaults to Optional.
	/// </summary>
	public static IEnumerable<TService> RequireAll<TService>(RequireFlags flags = RequireFlags.Optional)
		where TService : class => Current.RequireAll<TService>(flags);

	public static TService RequireOrImplement<TService>(Func<TService> factory, RequireFlags flags = RequireFlags.None) where TService : class =>
		Current.RequireOrImplement(factory, flags);

	public static TService Implement<TService>(TService instance)
	{
		Current.Implement(instance);

		return instance;
	}

	public static void Implement<TService, TInstance>()
		where TInstance : class, TService, new() =>
		Current.Implement<TService, TInstance>();

	public static void Implement(Type serviceType, object instance) =>
		Current.Implement(serviceType, instance);

	public static void Implement<TService>(Func<TService> factory) where TService : class =>
		Current.Implement(factory);

	public static void Implement<TService, TInstance>(Func<TInstance> factory) where TInstance : class, TService =>
		Current.Implement<TService, TInstance>(factory);

	public static void Implement<TService>(Type serviceType, Func<TService> factory) where TService : class =>
		Current.Implement<TService>(serviceType, factory);

	public static void ImplementAll(object obj) => Current.ImplementAll(obj);
	public static void ImplementAll(Type    type) => Current.ImplementAll(type);

	/// <summary>
	/// Catalogs are looked up on Global, so catalog registrations don't depend on the entered
	/// context.
	/// </summary>
	public static ICatalog CatalogFor<TService>() where TService : class, ICatalogable => Global.CatalogFor<TService>();

	public static IEnumerable<TService> Objects<TService>() where TService : class, ICatalogable =>
		CatalogFor<TService>().Objects().InstancesOf<TService>();

	/// <summary>
	/// Looks the name up in the service's catalog and does not go through Current.
	/// </summary>
	public static TService Require<TService>(string name) where TService : class, ICatalogable =>
		CatalogFor<TService>().Require<TService>(name);

	/// <summary>
	/// Activator needs a public constructor that matches the arguments, and the generic overload
	/// below throws InvalidCastException if the result isn't a TObj.
	/// </summary>
	public static object CreateInstance(Type type, params object[] args) => Activator.CreateInstance(type, args);

	public static TObj CreateInstance<TObj>(Type type, params object[] args) => (TObj)CreateInstance(type, args);

	/// <summary>
	/// Casts to TObj but still returns the result typed as object.
	/// </summary>
	public static object CreateInstance<TObj>(params object[] args) => CreateInstance<TObj>(typeof(TObj), args);

	/// <summary>
	/// Gives the object context of whichever thread reads the property.
	/// </summary>
	public static IObjectContext<Thread> Thread => Global.ForObject(System.Threading.Thread.CurrentThread);

	public static IContext Parent => Current?.ParentContext;

	public static IGlobalContext Global => GlobalContext.Instance;

	/// <summary>
	/// Resolved with default flags on every read, so the provider follows the current context.
	/// </summary>
	public static System.IServiceProvider ServiceProvider => Require<System.IServiceProvider>();
}
