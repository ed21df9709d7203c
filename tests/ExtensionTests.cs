/*
 * Checks ExtendBy: binding an Extension<T> class to its target objects, building a class through a
 * constructor that takes the target, and a ServiceObject offering an extension's services on
 * itself only.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ExtensionTests
{
	public class Page { }
	public class Footer : Extension<Page> { }

	public class Sheet { }
	public class Margin
	{
		public Margin(Sheet sheet) => Sheet = sheet;
		public Sheet Sheet { get; }
	}

	public interface IWordCount : IService { int Count { get; } }
	public class WordCounter : Extension<Book>, IWordCount
	{
		public int Count => 3;
	}
	public class Book : ServiceObject
	{
		public Book() => ExtendBy(new WordCounter());
	}

	public class Plain { }

	[Fact]
	public void ExtendBy_binds_an_extension_to_each_target()
	{
		Context.ExtendBy(typeof(Footer));
		var page = new Page();

		// The bound Footer's Instance is the page it was required from.
		Assert.Same(page, page.Require<Footer>().Instance);
	}

	[Fact]
	public void ExtendBy_builds_a_class_from_its_target_constructor()
	{
		Context.ExtendBy(typeof(Margin));
		var sheet = new Sheet();

		// Margin does not derive from Extension<Sheet>; it is built through its Sheet constructor.
		Assert.Same(sheet, sheet.Require<Margin>().Sheet);
	}

	[Fact]
	public void ServiceObject_ExtendBy_instance_offers_its_services()
	{
		var book = new Book();

		var counter = book.Require<IWordCount>();

		Assert.Equal(3, counter.Count);
		Assert.Same(book, ((WordCounter)counter).Instance);
		Assert.Null(Context.Require<IWordCount>());
	}

	[Fact]
	public void ExtendBy_of_a_type_that_extends_nothing_throws()
	{
		// Plain extends nothing, so both forms throw.
		Assert.Throws<ArgumentException>(() => Context.ExtendBy(typeof(Plain)));
		Assert.Throws<ArgumentException>(() => Context.Global.ExtendTypeBy(typeof(Plain)));
	}
}
