/*
 * Exercises extension rules built with Extend<T>: the Use forms, NoStore, When filters, priority,
 * nearer target types, names picked by request filters, any-object and predicate targets, and the
 * limit of one source per rule. Each test extends its own classes.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ExtensionRuleTests
{
	public interface IBadge { }
	public class Badge : IBadge { }
	public class GoldBadge : IBadge { }
	public class Visitor { }
	public class Member { }
	public class Patron { }
	public class Sponsor { }
	public class Trainee { }
	public class Freelancer { }
	public class Volunteer { }

	public class Guest { public bool Vip { get; init; } }
	public class Staff { }
	public class Manager : Staff { }
	public class Intern { }
	public class Contractor { }
	public interface IAnyone { }
	public class Anyone : IAnyone { }
	public class Temp { public string Name { get; init; } }

	[Fact]
	public void Use_forms_build_the_service_for_the_object()
	{
		var badge = new Badge();
		Context.Extend<Patron>().Implement<IBadge>().Use(badge);
		Context.Extend<Sponsor>().Implement<IBadge>().Use<GoldBadge>();
		Context.Extend<Trainee>().Implement<IBadge>().Use(typeof(GoldBadge));
		Context.Extend<Freelancer>().Implement<IBadge>().Use(c => new Badge());

		Assert.Same(badge, new Patron().Require<IBadge>());
		Assert.IsType<GoldBadge>(new Sponsor().Require<IBadge>());
		Assert.IsType<GoldBadge>(new Trainee().Require<IBadge>());
		Assert.IsType<Badge>(new Freelancer().Require<IBadge>());
	}

	[Fact]
	public void NoStore_rule_gives_a_new_instance_on_each_request()
	{
		// With NoStore, each request runs the factory again; without it, the first Badge is kept
		// for that member and returned again.
		Context.Extend<Visitor>().Implement<IBadge>().Use(v => new Badge()).NoStore();
		Context.Extend<Member>().Implement<IBadge>().Use(m => new Badge());
		var visitor = new Visitor();
		var member = new Member();

		Assert.NotSame(visitor.Require<IBadge>(), visitor.Require<IBadge>());
		Assert.Same(member.Require<IBadge>(), member.Require<IBadge>());
	}

	[Fact]
	public void When_priority_and_nearer_target_choose_the_rule()
	{
		Context.Extend<Guest>().Implement<IBadge>().Use(g => new GoldBadge()).When(g => g.Vip);
		Assert.IsType<GoldBadge>(new Guest { Vip = true }.Require<IBadge>());
		// When the When predicate is false, no rule applies and Require returns null.
		Assert.Null(new Guest().Require<IBadge>());

		Context.Extend<Staff>().Implement<IBadge>().Use(s => new Badge());
		// Both rules fit a Manager, and the rule for the nearer target type, Manager, wins, while
		// a Staff still gets a Badge.
		Context.Extend<Manager>().Implement<IBadge>().Use(m => new GoldBadge());
		Assert.IsType<GoldBadge>(new Manager().Require<IBadge>());
		Assert.IsType<Badge>(new Staff().Require<IBadge>());

		Context.Extend<Intern>().Implement<IBadge>().Use(i => new Badge()).Priority(1);
		// Of the two rules for Intern, the one with priority 5 beats the one with priority 1.
		Context.Extend<Intern>().Implement<IBadge>().Use(i => new GoldBadge()).Priority(5);
		Assert.IsType<GoldBadge>(new Intern().Require<IBadge>());
	}

	[Fact]
	public void Named_rule_is_picked_with_a_request_filter()
	{
		Context.Extend<Contractor>().Implement<IBadge>().Use(c => new Badge()).WithName("plain");
		Context.Extend<Contractor>().Implement<IBadge>().Use(c => new GoldBadge()).WithName("gold");
		var request = ServiceRequest.Create(typeof(IBadge));
		// The filter receives the rules as the request resolves, and only the rule named gold
		// passes it.
		request.Filter = rule => ((GenericImplementRule)rule).Name == "gold";

		Assert.IsType<GoldBadge>(new Contractor().Context().Require(request).Instance);
	}

	[Fact]
	public void Any_object_and_selector_rules()
	{
		// ExtendAnyObject reaches objects of any class, here a Uri.
		Context.ExtendAnyObject().Implement<IAnyone>().Use(o => new Anyone());
		// A predicate rule matches per instance: Ann gets a GoldBadge, and Bob gets nothing.
		Context.Extend(o => o is Temp && ((Temp)o).Name == "Ann").Implement<IBadge>().Use(o => new GoldBadge());

		Assert.NotNull(new Uri("http://localhost").Require<IAnyone>());
		Assert.IsType<GoldBadge>(new Temp { Name = "Ann" }.Require<IBadge>());
		Assert.Null(new Temp { Name = "Bob" }.Require<IBadge>());
	}

	[Fact]
	public void Rule_takes_one_factory_only()
	{
		var rule = Context.Extend<Volunteer>().Implement<IBadge>().Use(v => new Badge());

		// The rule already has a factory, so a second Use throws; a second WithName throws as
		// well.
		Assert.Throws<InvalidOperationException>(() => rule.Use<GoldBadge>());
		Assert.Throws<InvalidOperationException>(() => rule.WithName("a").WithName("b"));
	}
}
