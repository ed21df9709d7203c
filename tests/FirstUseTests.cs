/*
 * Checks that Context, Is and Require each work as the very first call into the library, invoking
 * them by reflection against a separately loaded copy.
 */
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Talnovia.ServiceModel.Tests;

// Each call runs first in a fresh copy of the library, whose static state nothing has touched yet.
public class FirstUseTests
{
	private static object FirstCall(Func<Assembly, object> call)
	{
		// The load context is collectible, so Unload can release the copy when the call ends.
		var alc = new AssemblyLoadContext(null, true);
		try
		{
			return call(alc.LoadFromAssemblyPath(typeof(Context).Assembly.Location));
		}
		finally
		{
			alc.Unload();
		}
	}

	private static MethodInfo Method(Assembly asm, string type, string name, params Type[] args) =>
		asm.GetType("Talnovia.ServiceModel." + type).GetMethod(name, args);

	[Fact]
	public void Global_context_is_ready_whatever_the_first_call()
	{
		Assert.NotNull(FirstCall(asm =>
			Method(asm, "TypeExtensions", "Context", typeof(Type)).Invoke(null, [typeof(Uri)])));

		Assert.Equal(false, FirstCall(asm =>
			Method(asm, "ObjectExtensions", "Is", typeof(object), typeof(Type)).Invoke(null, [new object(), typeof(IDisposable)])));

		Assert.Null(FirstCall(asm =>
		{
			var flags = asm.GetType("Talnovia.ServiceModel.RequireFlags");
			// RequireFlags belongs to the loaded copy, so the zero flags value is built from that
			// copy's enum type.
			return Method(asm, "ObjectExtensions", "Require", typeof(object), typeof(Type), flags)
				.Invoke(null, [new object(), typeof(IDisposable), Enum.ToObject(flags, 0)]);
		}));
	}
}
