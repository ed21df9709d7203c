/*
 * Calls Context.Enter with the context on construction and Context.Exit with the same context on
 * Dispose, so a using block pairs them.
 */
namespace Talnovia.ServiceModel;

public class ContextScope : IDisposable
{
    protected IContext _context;
    public ContextScope(IContext context)
    {
        if (context == null)
            throw new ArgumentNullException("context");
        _context = context;
        Context.Enter(context);
    }

    #region IDisposable
    public void Dispose()
    {
        Context.Exit(_context);
    }
    #endregion
}
