/*
 * An unnamed BaseContext that, like any non-global context, takes Context.Current as parent when
 * constructed.
 */
namespace Talnovia.ServiceModel;

public class UserContext : BaseContext
{
    public UserContext() : base(null)
    {
        
    }
}
