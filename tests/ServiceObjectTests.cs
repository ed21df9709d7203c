/*
 * Checks ServiceObject: ExtendBy in a constructor binds an extension, the protected Implement adds
 * a stored service for that object only, and Dispose stops the object from being returned as a
 * service.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ServiceObjectTests
{
	public class Document : ServiceObject
	{
		public Document() => ExtendBy<Spelling>();
	}

	public class Spelling : Extension<Document> { }

	public interface IIndex { }
	public class Index : IIndex { }
	public class Catalogue : ServiceObject
	{
		public Catalogue() => Implement<IIndex>(() => new Index());
	}

	public interface IPrinter { }
	public class Printer : ServiceObject, IPrinter { }

	[Fact]
	public void ExtendBy_in_constructor_gives_the_bound_extension()
	{
		var doc = new Document();

		var spelling = doc.Require<Spelling>();

		Assert.NotNull(spelling);
		Assert.Same(doc, spelling.Instance);
	}

	[Fact]
	public void Protected_Implement_gives_a_local_service()
	{
		var catalogue = new Catalogue();

		Assert.IsType<Index>(catalogue.Require<IIndex>());
		Assert.Same(catalogue.Require<IIndex>(), catalogue.Require<IIndex>());
		// The service stays on the catalogue, and the global context does not see it.
		Assert.Null(Context.Require<IIndex>());
	}

	[Fact]
	public void Disposed_service_is_no_longer_returned()
	{
		var printer = new Printer();
		Context.Implement<IPrinter>(printer);
		Assert.Same(printer, Context.Require<IPrinter>());

		printer.Dispose();

		// Disposal removes the printer from the global context.
		Assert.Null(Context.Require<IPrinter>());
	}
}
