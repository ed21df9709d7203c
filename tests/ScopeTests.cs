/*
 * Checks nested scopes: an inner implementation hides the outer one until the scope is disposed,
 * Local keeps the parent out, and each thread keeps its own current scope.
 */
using Xunit;

namespace Talnovia.ServiceModel.Tests;

public class ScopeTests
{
	public interface ILogger { }
	public class Logger : ILogger { }

	public interface IFormatter { }
	public class Formatter : IFormatter { }

	public interface ISink { }
	public class Sink : ISink { }

	[Fact]
	public void Scope_overrides_the_outer_service_until_disposed()
	{
		var outer = new Logger();
		var inner = new Logger();
		var formatter = new Formatter();
		Context.Implement<ILogger>(outer);
		Context.Implement<IFormatter>(formatter);

		using (Context.NewScope())
		{
			Context.Implement<ILogger>(inner);

			Assert.Same(inner, Context.Require<ILogger>());
			Assert.Same(formatter, Context.Require<IFormatter>());
			// RequireAll lists the scope's logger before the outer one.
			Assert.Equal(new[] { inner, outer }, Context.RequireAll<ILogger>());
		}

		Assert.Same(outer, Context.Require<ILogger>());
	}

	[Fact]
	public void Local_flag_keeps_the_parent_out()
	{
		Context.Implement<ISink>(new Sink());

		using (Context.NewScope())
		{
			// Local looks only in the scope, which has no ISink.
			Assert.Null(Context.Require<ISink>(RequireFlags.Local));
			Assert.NotNull(Context.Require<ISink>());
		}
	}

	[Fact]
	public void Each_thread_sees_its_own_scope()
	{
		var entered = new ManualResetEventSlim();
		var checkedScope = new ManualResetEventSlim();
		using (Context.NewScope())
		{
			var mine = Context.Current;
			var other = new Thread(() =>
			{
				using (Context.NewScope())
				{
					entered.Set();
					checkedScope.Wait();
				}
			}) { IsBackground = true };
			other.Start();
			entered.Wait();
			// The other thread has entered its own scope, yet this thread's Current is unchanged.
			Assert.Same(mine, Context.Current);
			checkedScope.Set();
			other.Join();
			Assert.Same(mine, Context.Current);
		}
		// Leaving the last scope restores the global context.
		Assert.Same(Context.Global, Context.Current);
	}
}
