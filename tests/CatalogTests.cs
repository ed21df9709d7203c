using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class CatalogTests
{
	public interface IExporter : IService, ICatalogable { }
	public class XmlExporter : ServiceObject, IExporter { }

	public interface IImporter : IService, ICatalogable { }
	public class XmlImporter : IImporter { }

	[Fact]
	public void Disposed_catalog_instance_is_created_anew()
	{
		Context.ForService<IExporter>().Register<XmlExporter>();
		var first = (XmlExporter)Context.Require<IExporter>("XmlExporter");

		first.Dispose();
		var second = Context.Require<IExporter>("XmlExporter");

		Assert.NotNull(second);
		Assert.NotSame(first, second);
	}

	[Fact]
	public void Unregister_removes_an_entry_whose_instance_was_created()
	{
		Context.ForService<IImporter>().Register<XmlImporter>();
		var importer = Context.Require<IImporter>("XmlImporter");

		Context.ForService<IImporter>().Unregister(importer);

		Assert.Empty(Context.CatalogFor<IImporter>().Objects());
	}
}
