/*
 * Checks per-object services: ForObject implementations stay with one instance, RequireOrImplement
 * stores its result on the object, type rules reach only assignable types, and Is sees services
 * given by extension rules.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ObjectContextTests
{
	public interface IColor { }
	public class Color : IColor { }
	public class Car { }

	public interface IOwner { }
	public class Owner : IOwner { }
	public class Bike { }

	public interface IWheel { }
	public class Wheel : IWheel { }
	public class Vehicle { }
	public class Truck : Vehicle { }

	public class Order { public int Number { get; init; } }
	public class Page { }
	public class Footer : Extension<Page> { }

	[Fact]
	public void Object_context_gives_what_was_implemented_for_that_object()
	{
		var car = new Car();
		var other = new Car();
		var color = new Color();
		Context.ForObject(car).Implement<IColor>(color);

		Assert.Same(color, car.Require<IColor>());
		Assert.True(car.TryRequire(out IColor tried));
		Assert.Same(color, tried);
		Assert.True(car.Is<IColor>());
		Assert.False(other.Is<IColor>());
		Assert.Null(other.Require<IColor>());
		// WithService keeps only the objects that have IColor and yields their services, here just
		// color.
		Assert.Equal(new[] { color }, new object[] { other, car }.WithService<IColor>());
	}

	[Fact]
	public void RequireOrImplement_on_an_object_implements_once()
	{
		var bike = new Bike();

		var first = bike.RequireOrImplement<IOwner>(() => new Owner());

		Assert.Same(first, bike.RequireOrImplement<IOwner>(() => new Owner()));
		Assert.Same(first, bike.Require<IOwner>());
		// Another Bike has no owner.
		Assert.Null(new Bike().Require<IOwner>());
	}

	[Fact]
	public void Type_rule_reaches_assignable_types_only()
	{
		Context.ExtendType<Vehicle>().Implement<IWheel>().Use(t => new Wheel());

		Assert.NotNull(typeof(Truck).Context().Require<IWheel>());
		// Bike is not a Vehicle, so the type rule does not reach it.
		Assert.Null(typeof(Bike).Context().Require<IWheel>());
	}

	[Fact]
	public void Is_sees_what_extension_rules_give_the_object()
	{
		Context.Extend<Order>().Implement<IOwner>().Use(o => new Owner()).When(o => o.Number > 10);
		Context.ExtendBy(typeof(Footer));

		Assert.True(new Order { Number = 42 }.Is<IOwner>());
		// Is follows the When predicate, and Number 3 is not above 10.
		Assert.False(new Order { Number = 3 }.Is<IOwner>());
		Assert.True(new Page().Is<Footer>());
	}
}
