/*
 * Covers catalogs of named implementations: registering by type or by instance, listing names and
 * types, requiring by name, choosing a default with Use or per object with UseCatalog, refusing
 * bad registrations, and recreating or removing entries. Each test uses its own service interface
 * because the catalogs live in the shared global context.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class CatalogTests
{
	public interface IExporter : IService, ICatalogable { }
	public class XmlExporter : ServiceObject, IExporter { }

	public interface IImporter : IService, ICatalogable { }
	public class XmlImporter : IImporter { }

	public interface IReport : IService, ICatalogable { }
	public class SalesReport : IReport { }
	public class StockReport : IReport { }

	public interface IChart : IService, ICatalogable { }
	public class BarChart : IChart { }
	public class PieChart : IChart { }
	public interface IGauge : IService, ICatalogable { }
	public class Dial : IGauge { }
	public class Meter : IGauge { }
	public class Dashboard { public string Kind { get; init; } }

	public interface IFilter : IService, ICatalogable { }
	public class EmptyFilter : IFilter { }

	[Fact]
	public void Registered_implementations_are_listed_and_required_by_name()
	{
		var stock = new StockReport();
		// Register<SalesReport>("sales") keeps the given name, while the instance registered
		// without a name is listed under its type name, StockReport.
		Context.ForService<IReport>().Register<SalesReport>("sales").Register(stock);

		Assert.Equal(new[] { "sales", "StockReport" }, Context.CatalogFor<IReport>().Objects().Names().OrderBy(a => a));
		Assert.Equal(new[] { typeof(SalesReport), typeof(StockReport) },
			Context.CatalogFor<IReport>().Objects().Types().OrderBy(a => a.Name));
		Assert.IsType<SalesReport>(Context.Require<IReport>("sales"));
		Assert.Same(stock, Context.Require<IReport>("StockReport"));
		Assert.Equal(2, Context.Objects<IReport>().Count());
	}

	[Fact]
	public void Use_implements_the_service_from_the_catalog_or_a_type()
	{
		Context.ForService<IChart>().Register<BarChart>().Register<PieChart>();

		using (Context.NewScope())
		{
			// Inside the scope, the catalog entry named PieChart becomes the plain IChart answer,
			// the same instance that Require by name returns.
			Context.ForService<IChart>().Use("PieChart");
			Assert.Same(Context.Require<IChart>("PieChart"), Context.Require<IChart>());
		}

		using (Context.NewScope())
		{
			Context.ForService<IChart>().Use<BarChart>();
			Assert.IsType<BarChart>(Context.Require<IChart>());
		}
	}

	[Fact]
	public void UseCatalog_picks_a_catalog_instance_for_the_object()
	{
		Context.ForService<IGauge>().Register<Dial>().Register<Meter>();
		// For each Dashboard, the gauge whose type name equals Kind is picked, so Kind "Meter"
		// yields the Meter instance.
		Context.Extend<Dashboard>().Implement<IGauge>().UseCatalog((d, gauge) => gauge.GetType().Name == d.Kind);

		Assert.IsType<Meter>(new Dashboard { Kind = "Meter" }.Require<IGauge>());
		Assert.IsType<Dial>(new Dashboard { Kind = "Dial" }.Require<IGauge>());
	}

	[Fact]
	public void Register_refuses_interfaces_and_foreign_instances_and_ignores_repeats()
	{
		var builder = Context.ForService<IFilter>();

		// An interface type cannot be registered, and neither can an instance that does not
		// implement the service.
		Assert.Throws<ArgumentException>(() => builder.Register(typeof(IFilter)));
		Assert.Throws<ArgumentException>(() => Context.ForService(typeof(IFilter)).Register(new SalesReport()));

		// Registering EmptyFilter again under another name adds nothing, and one entry stays.
		builder.Register<EmptyFilter>().Register<EmptyFilter>("again");
		Assert.Single(Context.CatalogFor<IFilter>().Objects());
	}

	[Fact]
	public void Disposed_catalog_instance_is_created_anew()
	{
		Context.ForService<IExporter>().Register<XmlExporter>();
		var first = (XmlExporter)Context.Require<IExporter>("XmlExporter");

		// XmlExporter is a ServiceObject; after Dispose, the catalog makes a new instance on the
		// next request.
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
