using Talnovia.ServiceModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnovia.ServiceModel.Tests;

public class GlobalContextTests
{
	public interface IClock { }
	public class Clock : IClock { }

	[Fact]
	public void Implemented_service_is_required_back()
	{
		var clock = new Clock();
		Context.Implement<IClock>(clock);

		Assert.Same(clock, Context.Require<IClock>());
	}
}
