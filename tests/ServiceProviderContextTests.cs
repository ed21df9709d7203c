/*
 * Checks that a ServiceProviderContext entered as a scope answers from its IServiceProvider first
 * and falls back to the outer context for everything else.
 */
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ServiceProviderContextTests
{
	public interface IMailer { }
	public class Mailer : IMailer { }

	public interface IQueue { }
	public class Queue : IQueue { }

	[Fact]
	public void Provider_services_come_first_and_the_rest_from_the_parent()
	{
		var outerMailer = new Mailer();
		var queue = new Queue();
		Context.Implement<IMailer>(outerMailer);
		Context.Implement<IQueue>(queue);
		var provider = new ServiceCollection().AddSingleton<IMailer, Mailer>().BuildServiceProvider();

		using (new ContextScope(new ServiceProviderContext(provider)))
		{
			Assert.Same(provider.GetService<IMailer>(), Context.Require<IMailer>());
			// The provider has no IQueue, so the outer queue is returned.
			Assert.Same(queue, Context.Require<IQueue>());
		}

		Assert.Same(outerMailer, Context.Require<IMailer>());
	}
}
