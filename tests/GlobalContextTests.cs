/*
 * Exercises the global context through the static Context API: implementing by instance, type and
 * factory, ImplementAll, RequireOrImplement, replacement, missing services, new-instance requests,
 * lazy Service<T>, and disposal and reset of a UserContext. Parallel test runs are switched off
 * for the whole assembly because these test classes share and change global state.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnovia.ServiceModel.Tests;

public class GlobalContextTests
{
	public interface IClock { }
	public class Clock : IClock { }

	public interface ITimer { }
	public class Timer : ITimer { }

	public interface ICounter { }
	public class Counter : ICounter { }

	public interface IAlarm : IService { }
	public interface ISnooze : IService { }
	public class AlarmClock : IAlarm, ISnooze { }

	public interface IBell { }
	public class Bell : IBell { }

	public interface IChime { }
	public class Chime : IChime { }

	public interface IMissing { }

	public interface ISundial { }
	public class Sundial : ISundial { }

	public class Metronome { }

	public interface IHourglass { }
	public class Hourglass : IHourglass, IDisposable
	{
		public bool IsDisposed { get; private set; }
		public void Dispose() => IsDisposed = true;
	}

	[Fact]
	public void Implemented_service_is_required_back()
	{
		var clock = new Clock();
		Context.Implement<IClock>(clock);

		Assert.Same(clock, Context.Require<IClock>());
		// The global context also answers as a System.IServiceProvider.
		Assert.Same(clock, ((System.IServiceProvider)Context.Global).GetService(typeof(IClock)));
	}

	[Fact]
	public void Implement_by_type_stores_one_instance_and_RequireNew_makes_another()
	{
		// A type implementation stores one Timer that Require and TryRequire share, and RequireNew
		// builds another.
		Context.Implement<ITimer, Timer>();

		var stored = Context.Require<ITimer>();
		Assert.IsType<Timer>(stored);
		Assert.Same(stored, Context.Require<ITimer>());
		Assert.True(Context.TryRequire(out ITimer tried));
		Assert.Same(stored, tried);

		var fresh = Context.RequireNew<ITimer>();
		Assert.IsType<Timer>(fresh);
		Assert.NotSame(stored, fresh);
	}

	[Fact]
	public void Implement_with_factory_calls_it_once_for_the_stored_instance()
	{
		var calls = 0;
		Context.Implement<ICounter>(() => { calls++; return new Counter(); });

		Assert.Same(Context.Require<ICounter>(), Context.Require<ICounter>());
		// Two Require calls ran the factory only once, because the first result is stored.
		Assert.Equal(1, calls);
	}

	[Fact]
	public void ImplementAll_implements_each_IService_interface_of_an_object()
	{
		var alarm = new AlarmClock();
		// Each IService interface of AlarmClock, here IAlarm and ISnooze, is answered by the same
		// object.
		Context.ImplementAll(alarm);

		Assert.Same(alarm, Context.Require<IAlarm>());
		Assert.Same(alarm, Context.Require<ISnooze>());
	}

	[Fact]
	public void RequireOrImplement_implements_only_when_missing()
	{
		var first = Context.RequireOrImplement<IBell>(() => new Bell());
		// The second call returns the first Bell instead of implementing IBell again.
		var second = Context.RequireOrImplement<IBell>(() => new Bell());

		Assert.Same(first, second);
		Assert.Same(first, Context.Require<IBell>());
	}

	[Fact]
	public void Implement_replaces_an_earlier_rule_for_the_same_service()
	{
		var second = new Chime();
		Context.Implement<IChime>(new Chime());
		Context.Require<IChime>();
		// The second Implement replaces the first rule, even after that rule was used, and leaves
		// a single IChime.
		Context.Implement<IChime>(second);

		Assert.Same(second, Context.Require<IChime>());
		Assert.Single(Context.RequireAll<IChime>());
	}

	[Fact]
	public void Missing_service_is_null_or_throws_when_required()
	{
		Assert.Null(Context.Require<IMissing>());
		Assert.False(Context.TryRequire(out IMissing _));
		// Without flags, a missing service comes back as null; RequireFlags.Required makes it
		// throw instead.
		Assert.Throws<ServiceNotFoundException>(() => Context.Require<IMissing>(RequireFlags.Required));
	}

	[Fact]
	public void New_request_skips_a_rule_that_holds_only_an_instance()
	{
		Context.Implement<ISundial>(new Sundial());

		// A rule that holds only an instance cannot build a new one, so RequireNew returns null.
		Assert.Null(Context.RequireNew<ISundial>());
	}

	[Fact]
	public void Service_struct_resolves_lazily_from_the_current_context()
	{
		Service<Metronome> lazy = default;
		var metronome = new Metronome();
		Context.Implement(metronome);

		// The default Service<T> resolves when it is converted, which happens after Metronome was
		// implemented.
		Metronome resolved = lazy;
		Assert.Same(metronome, resolved);
	}

	[Fact]
	public void DisposeService_disposes_and_Dispose_or_Reset_drop_the_rules()
	{
		var context = new UserContext();
		var hourglass = new Hourglass();
		context.Implement<IHourglass>(hourglass);
		Assert.Same(hourglass, context.Require<IHourglass>());

		// DisposeService disposes the object and stops it from being returned; Reset and Dispose
		// then clear the rules.
		context.DisposeService(hourglass);
		Assert.True(hourglass.IsDisposed);
		Assert.Null(context.Require<IHourglass>());

		context.Reset();
		Assert.Empty(context.Rules());

		context.Implement<IHourglass>(new Hourglass());
		context.Dispose();
		Assert.Empty(context.Rules());
	}

	[Fact]
	public void Enter_and_Exit_refuse_null()
	{
		// Entering or exiting a null context throws.
		Assert.Throws<ArgumentNullException>(() => Context.Enter(null));
		Assert.Throws<ArgumentNullException>(() => Context.Exit(null));
	}
}
