/*
 * Fluent builders that turn per-object service settings into GenericImplementRule objects and
 * register them with an IContext. ObjectContextBuilder holds a target type and default flags,
 * makes one rule for each Implement or Through call and hands it to the context. RuleBuilder then
 * edits that one rule: its priority, flags, name and selector, and its single source, which is
 * either a factory or a fixed instance. Each new rule starts with a selector that accepts only
 * IObjectContext<TObj> contexts, which is what lets every factory cast the context and read its
 * Target.
 */
using System.Runtime.CompilerServices;

namespace Talnovia.ServiceModel;

/// <summary>
/// Mutable struct: each fluent method changes its own fields and returns a copy, so a new target or
/// flag reaches later rules only through the chained return value.
/// </summary>
public struct ObjectContextBuilder<TObj>(IContext ctx, Type targetType) where TObj : class
{
	private readonly IContext     _ctx = ctx;
	private          Type         _targetType = targetType;
	/// <summary>
	/// Rules from a builder whose TObj is Type start with the Static flag; FlagAs can add bits to
	/// this default but never clears them.
	/// </summary>
	private          ImplementFlags _defaultFlags =
		typeof(TObj) == typeof(Type) ? ImplementFlags.Static : ImplementFlags.None;

	public ObjectContextBuilder(IContext ctx): this(ctx, typeof(TObj))
	{
	}

	public ObjectContextBuilder<TObj> Target<T>()
	{
		_targetType = typeof(T);

		return this;
	}

	public ObjectContextBuilder<TObj> Target(Type targetType)
	{
		_targetType = targetType;

		return this;
	}

	public ObjectContextBuilder<TObj> FlagAs(ImplementFlags flag)
	{
		_defaultFlags |= flag;

		return this;
	}

	/// <summary>
	/// The callback configures the rule before the context receives it, so the rule is already
	/// complete when it is registered.
	/// </summary>
	public ObjectContextBuilder<TObj> Implement<TService>(Action<RuleBuilder<TObj, TService>> builder)
		where TService : class
	{
		var rule = CreateRule(typeof(TService));
		
		builder(new RuleBuilder<TObj, TService>(rule));
		

		_ctx.Implement(rule);

		return this;
	}

	public ObjectContextBuilder<TObj> Implement(Type serviceType, Action<RuleBuilder<TObj, object>> builder)
	{
		var rule = CreateRule(serviceType);
		
		builder(new RuleBuilder<TObj, object>(rule));

		_ctx.Implement(rule);

		return this;
	}

	/// <summary>
	/// Registers the rule at once and returns a RuleBuilder for it; chained calls such as Use then
	/// set the source on that registered rule, which the
	/// Extend&lt;...&gt;().Implement&lt;...&gt;().Use(...) chains in the tests rely on.
	/// </summary>
	public RuleBuilder<TObj, TService> Implement<TService>()
		where TService : class
	{
		var rule = CreateRule(typeof(TService));
		
		_ctx.Implement(rule);
		
		return new RuleBuilder<TObj, TService>(rule);
	}

	public RuleBuilder<TObj, object> Implement(Type serviceType)
	{
		var rule = CreateRule(serviceType);
		
		_ctx.Implement(rule);
		
		return new RuleBuilder<TObj, object>(rule);
	}
	
	/// <summary>
	/// Makes a rule with no service type whose factory maps the target to another object, flagged
	/// Cache and AdaptContext; AdaptContextTests show the holder's services then answered from the
	/// selected object's context. It returns nothing, so it ends a chain.
	/// </summary>
	public void Through(Func<TObj, object> selector)
	{
		var rule = CreateRule(null);
		
		rule.Flags |= ImplementFlags.Cache | ImplementFlags.AdaptContext;
		rule.Factory = new ServiceFactory<object>((ctx, req) => selector(((IObjectContext<TObj>)ctx).Target));
		
		_ctx.Implement(rule);
	}

	private GenericImplementRule CreateRule(Type serviceType) => new()
	{
		ServiceType = serviceType,
		Flags       = _defaultFlags,
		TargetType  = _targetType,
		Selector    = (IContext ctx, IServiceRequest req) => ctx is IObjectContext<TObj>
	};
}

public readonly struct RuleBuilder<TObj, TService>(GenericImplementRule rule)
	where TObj : class
	where TService : class
{
	public RuleBuilder<TObj, TService> Priority(int value)
	{
		rule.Priority = value;

		return this;
	}

	public RuleBuilder<TObj, TService> FlagAs(ImplementFlags flag)
	{
		rule.Flags |= flag;

		return this;
	}

	public RuleBuilder<TObj, TService> Strict()
	{
		rule.Flags |= ImplementFlags.Strict;

		return this;
	}

	public RuleBuilder<TObj, TService> NoStore()
	{
		rule.Flags |= ImplementFlags.NoStore;

		return this;
	}

	public RuleBuilder<TObj, TService> Optional()
	{
		rule.Flags |= ImplementFlags.Optional;

		return this;
	}

	public RuleBuilder<TObj, TService> When(Func<TObj, bool> selector)
	{
		// Replaces the selector instead of adding to it, so only the last When counts; the TObj
		// type check stays, so the factory casts still hold.
		rule.Selector = (ctx, req) =>
			ctx is IObjectContext<TObj> objCtx && selector(objCtx.Target);

		return this;
	}

	public RuleBuilder<TObj, TService> WithName(string name)
	{
		// A rule takes one name; naming it a second time throws.
		if (rule.Name != null)
		{
			throw new InvalidOperationException();
		}

		rule.Name = name;

		return this;
	}

	public RuleBuilder<TObj, TService> UseCatalog(Func<TObj, TService, bool> selector)
	{
		return Use((TObj instance) =>
		{
			// The catalog is looked up on each factory call, and the first instance in it that the
			// selector accepts is returned; if none is accepted, the factory yields null.
			var catalog = Context
				.ForType<TService>()
				.Require<ICatalog>();

			return catalog.Objects()
				.InstancesOf<TService>()
				.FirstOrDefault(cat =>
				{
					return selector(instance, cat);
				});
		});
	}

	public RuleBuilder<TObj, TService> Use(Func<TObj, TService> selector)
	{
		// A rule has one source: a factory or an instance set earlier makes every Use and Through
		// form throw.
		if (rule.Factory != null)
		{
			throw new InvalidOperationException();
		}

		if (rule.Instance != null)
		{
			throw new InvalidOperationException();
		}

		rule.Factory = (ctx, req) => selector(((IObjectContext<TObj>)ctx).Target);

		return this;
	}

	public void Through<TService2>()
		where TService2 : class
	{
		Through(a => a.Require<TService2>());
	}

	public void Through(Func<TObj, object> selector)
	{
		if (rule.Factory != null)
		{
			throw new InvalidOperationException();
		}

		if (rule.Instance != null)
		{
			throw new InvalidOperationException();
		}

		rule.Factory = (ctx, req) => selector(((IObjectContext<TObj>)ctx).Target);
		rule.Flags  |= ImplementFlags.Cache | ImplementFlags.AdaptContext;
	}

	public RuleBuilder<TObj, TService> Use<TImpl>()
		where TImpl : class, TService, new()
	{
		if (rule.Factory != null)
		{
			throw new InvalidOperationException();
		}

		if (rule.Instance != null)
		{
			throw new InvalidOperationException();
		}

		rule.Factory = (ctx, req) => new TImpl();

		return this;
	}

	public RuleBuilder<TObj, TService> Use(Type implType)
	{
		if (rule.Factory != null)
		{
			throw new InvalidOperationException();
		}

		if (rule.Instance != null)
		{
			throw new InvalidOperationException();
		}

		rule.Factory = (ctx, req) => Context.CreateInstance<TService>(implType);

		return this;
	}

	public RuleBuilder<TObj, TService> Use(TService instance)
	{
		if (rule.Factory != null)
		{
			throw new InvalidOperationException();
		}

		if (rule.Instance != null)
		{
			throw new InvalidOperationException();
		}

		rule.Instance =  instance;
		rule.Flags    |= ImplementFlags.Cache;

		return this;
	}

	public RuleBuilder<TObj, TService> ProvideBy(Type implementType)
	{
		rule.ImplementType = implementType;

		return this;
	}
}
