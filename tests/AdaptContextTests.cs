/*
 * Checks Through rules, which answer an object's requests from another object's context, where
 * that object is picked either by a selector or as a service of the first object.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class AdaptContextTests
{
	public interface IEngine { }
	public class Engine : IEngine { }
	public class Inner { }
	public class Holder { public Inner Inner { get; } = new(); }
	public class Holder2 { public Inner Inner { get; } = new(); }

	[Fact]
	public void Through_selector_answers_from_the_selected_objects_context()
	{
		// This rule has no service type: both IEngine and Inner itself come from holder.Inner.
		Context.Extend<Holder>().Through(h => h.Inner);
		var holder = new Holder();
		var engine = new Engine();
		Context.ForObject(holder.Inner).Implement<IEngine>(engine);

		Assert.Same(engine, holder.Require<IEngine>());
		Assert.Same(holder.Inner, holder.Require<Inner>());
	}

	[Fact]
	public void Through_service_answers_from_that_services_context()
	{
		Context.Extend<Holder2>().Implement<Inner>().Use(h => h.Inner);
		// Inner is first made a service of Holder2, so that Through<Inner> can require it.
		Context.Extend<Holder2>().Implement<IEngine>().Through<Inner>();
		var holder = new Holder2();
		var engine = new Engine();
		Context.ForObject(holder.Inner).Implement<IEngine>(engine);

		Assert.Same(engine, holder.Require<IEngine>());
	}
}
