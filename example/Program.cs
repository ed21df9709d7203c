using Talnovia.ServiceModel;

// A global service, overridden inside a scope
Context.Implement<IGreeter>(new Greeter("Hello from the global context"));
using (Context.NewScope())
{
	Context.Implement<IGreeter>(new Greeter("Hello from a scope"));
	Console.WriteLine(Context.Require<IGreeter>().Greet());
}
Console.WriteLine(Context.Require<IGreeter>().Greet());

// A rule for every Order: its IGreeter is built from the order itself
Context.Extend<Order>().Implement<IGreeter>().Use(order => new Greeter("Order " + order.Number));
Console.WriteLine(new Order(42).Require<IGreeter>().Greet());

// A catalog of named implementations
Context.ForService<IPlugin>().Register<PdfPlugin>().Register<CsvPlugin>();
Console.WriteLine(Context.Require<IPlugin>("CsvPlugin").Run());

public interface IGreeter { string Greet(); }

public class Greeter(string text) : IGreeter
{
	public string Greet() => text;
}

public class Order(int number)
{
	public int Number { get; } = number;
}

public interface IPlugin : IService, ICatalogable { string Run(); }

public class PdfPlugin : IPlugin { public string Run() => "PDF plugin"; }

public class CsvPlugin : IPlugin { public string Run() => "CSV plugin"; }
