/*
 * Checks ServiceManager helpers: naming objects, telling shared, local, catalogable and type
 * services apart, measuring type distance, and formatting rules and requests that use generic
 * types.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ServiceManagerTests
{
	[Catalogable("fancy")]
	public class Fancy { }
	public class Plain { }
	public class Labelled : INamed { public string Name => "label"; }

	public interface IShared : IService { }
	public interface ILocal : ILocalService { }
	public interface IListed : ICatalogable { }
	public interface ITyped : ITypeService<Plain> { }

	[Service(ServiceUsage.Local)]
	public class LocalOnly { }

	public class Base { }
	public class Middle : Base { }
	public class Leaf : Middle { }
	public class Box<T> { }
	public class IntBox : Box<int> { }

	[Fact]
	public void Name_comes_from_the_argument_attribute_INamed_or_type()
	{
		// An explicit name wins over the Catalogable attribute; without one, the attribute, INamed
		// or the type name supplies it.
		Assert.Equal("given", ServiceManager.Name(new Fancy(), "given"));
		Assert.Equal("fancy", ServiceManager.Name(new Fancy()));
		Assert.Equal("label", ServiceManager.Name(new Labelled()));
		Assert.Equal("Plain", ServiceManager.Name(new Plain()));
	}

	[Fact]
	public void Kinds_of_service_are_told_apart()
	{
		Assert.True(ServiceManager.IsService(typeof(IShared)));
		Assert.True(ServiceManager.IsService(typeof(ILocal)));
		// ILocalService itself does not count as a service, though ILocal, which derives from it,
		// does.
		Assert.False(ServiceManager.IsService(typeof(ILocalService)));
		Assert.False(ServiceManager.IsService(typeof(Plain)));
		Assert.True(ServiceManager.IsLocalService(typeof(ILocal)));
		Assert.False(ServiceManager.IsLocalService(typeof(IShared)));
		// A class becomes local through the Service attribute with ServiceUsage.Local.
		Assert.True(ServiceManager.IsLocalService(typeof(LocalOnly)));
		Assert.True(ServiceManager.IsCatalogable(typeof(IListed)));
		Assert.True(ServiceManager.IsTypeService(typeof(ITyped)));
		Assert.False(ServiceManager.IsTypeService(typeof(IShared)));
		Assert.Equal(ServiceUsage.Local, ServiceManager.Usage(typeof(LocalOnly)));
		Assert.Equal(ServiceUsage.None, ServiceManager.Usage(typeof(Plain)));
	}

	[Fact]
	public void TypeDistance_counts_base_classes()
	{
		Assert.Equal(0, ServiceManager.TypeDistance(typeof(Leaf), typeof(Leaf)));
		// Leaf to Base passes two base classes: Leaf to Middle, then Middle to Base.
		Assert.Equal(2, ServiceManager.TypeDistance(typeof(Leaf), typeof(Base)));
		// An implemented interface counts as distance 0.
		Assert.Equal(0, ServiceManager.TypeDistance(typeof(Labelled), typeof(INamed)));
		Assert.Equal(0, ServiceManager.TypeDistance(typeof(Box<int>), typeof(Box<int>)));
		// An open generic definition matches its closed base, so IntBox to Box<> is one step.
		Assert.Equal(1, ServiceManager.TypeDistance(typeof(IntBox), typeof(Box<>)));
	}

	[Fact]
	public void Rules_and_requests_format_generic_types()
	{
		var rule = new GenericImplementRule { ServiceType = typeof(List<int>), TargetType = typeof(Dictionary<string, Plain>) };
		var request = ServiceRequest.Create(typeof(List<int>), RequireFlags.New);

		// Generic arguments print by their simple names, joined by a comma with no space.
		Assert.Equal("RULE  for 'List<Int32>' target 'Dictionary<String,Plain>'", rule.ToString());
		Assert.Equal("REQUEST for 'List<Int32>' New", request.ToString());
	}
}
