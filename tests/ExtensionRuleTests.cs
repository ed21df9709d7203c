using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ExtensionRuleTests
{
	public interface IBadge { }
	public class Badge : IBadge { }
	public class Visitor { }
	public class Member { }

	[Fact]
	public void NoStore_rule_gives_a_new_instance_on_each_request()
	{
		Context.Extend<Visitor>().Implement<IBadge>().Use(v => new Badge()).NoStore();
		Context.Extend<Member>().Implement<IBadge>().Use(m => new Badge());
		var visitor = new Visitor();
		var member = new Member();

		Assert.NotSame(visitor.Require<IBadge>(), visitor.Require<IBadge>());
		Assert.Same(member.Require<IBadge>(), member.Require<IBadge>());
	}
}
