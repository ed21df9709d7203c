using System.Collections.Generic;
using System.Linq.Expressions;

namespace Talnovia.ServiceModel;

//---------------------------------------------
// A context that exists in the world of objects
// Allows selectors for object that resolve to a context

public interface IGlobalContext : IContext
{
    IObjectContext<TObj> ContextFor<TObj>(TObj                                     obj) where TObj : class;
    IContext             ContextFor(Expression<ObjectSelector> selector);
    IEnumerable<IContext>   ExtensionsFor<TObj>(TObj      target)   where TObj : class;
}
