/*
 * Checks type services added with ExtendTypeBy: a closed describer reaches its type, that type's
 * subclasses and their instances, and an open generic describer is closed for each matching type.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class TypeServiceTests
{
	public interface IDescriber<T> : ITypeService<T> { string Describe(Type type); }

	public class Shape { }
	public class Circle : Shape { }
	public class ShapeDescriber : IDescriber<Shape>
	{
		public string Describe(Type type) => "shape " + type.Name;
	}

	public class Animal { }
	public class Cat : Animal { }
	public class AnimalDescriber<T> : IDescriber<T> where T : Animal
	{
		public string Describe(Type type) => typeof(T).Name + " " + type.Name;
	}

	[Fact]
	public void Closed_type_service_reaches_types_and_instances()
	{
		Context.Global.ExtendTypeBy(typeof(ShapeDescriber));

		Assert.Equal("shape Circle", typeof(Circle).Context().Require<IDescriber<Shape>>().Describe(typeof(Circle)));
		Assert.IsType<ShapeDescriber>(new Circle().Require<IDescriber<Shape>>());
		// Cat is not a Shape, so the Shape describer is absent.
		Assert.Null(typeof(Cat).Context().Require<IDescriber<Shape>>());
	}

	[Fact]
	public void Open_type_service_is_made_for_each_type()
	{
		Context.Global.ExtendTypeBy(typeof(AnimalDescriber<>));

		Assert.IsType<AnimalDescriber<Cat>>(typeof(Cat).Context().Require<IDescriber<Cat>>());
		Assert.IsType<AnimalDescriber<Cat>>(new Cat().Require<IDescriber<Cat>>());
		// Circle fails the Animal constraint, so no describer is made.
		Assert.Null(typeof(Circle).Context().Require<IDescriber<Circle>>());
	}
}
