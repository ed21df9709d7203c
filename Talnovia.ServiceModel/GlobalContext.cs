/*
 * The root context, created once as a singleton that registers itself with ServiceManager and has
 * no parent. It hands out per-object contexts, kept on IServiceObject instances or in a weak table
 * keyed by object, and keeps selector-based extension contexts whose rules ObjectContext merges
 * in. InitServices makes each ICatalogable type resolve an ICatalog.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Talnovia.ServiceModel;

public class GlobalContext : BaseContext, IGlobalContext
{

    /// <summary>
    /// The private constructor means this field is the only instance.
    /// </summary>
    public static readonly GlobalContext Instance = new GlobalContext();

    /// <summary>
    /// Entries vanish when their key object is collected, so a context never keeps its object
    /// alive.
    /// </summary>
    private readonly ConditionalWeakTable<object, IContext> _contextTable;
    /// <summary>
    /// Expression keys compare by reference, so two separately built but identical selectors get
    /// two contexts.
    /// </summary>
    private readonly Dictionary<Expression<ObjectSelector>, ObjectContextInfo> _objectContexts;

    private GlobalContext() : base(null)
    {
        _contextTable = new ConditionalWeakTable<object, IContext>();
        _objectContexts = new Dictionary<Expression<ObjectSelector>, ObjectContextInfo>();
        ServiceManager.GlobalContext = this;
    }
    
    public override void InitServices()
    {
        var ext = this.ExtendType<ICatalogable>();
        ext.Implement<ICatalog>(b =>
        {
            // Each ICatalogable type gets a BaseCatalog closed over that type.
            b.Use(type => Context.CreateInstance<ICatalog>(typeof(BaseCatalog<>).MakeGenericType(type)));
        });
    }
    
    // properties
    [DebuggerStepThrough]
    public IObjectContext<TObj> ContextFor<TObj>(TObj obj) where TObj : class
    {
        if (obj == null) throw new ArgumentNullException(nameof(obj));
        var svc = obj as IServiceObject;
        if (svc != null)
        {
            // An IServiceObject carries its own context, created once and reused; the cast throws
            // if that context is not an IObjectContext of TObj.
            if (svc.LocalContext == null)
            {
                svc.LocalContext = ServiceManager.CreateObjectContext(obj);
            }
            return (IObjectContext<TObj>)svc.LocalContext;
        }

        if (!_contextTable.TryGetValue(obj, out var ctx))
        {
            ctx = ServiceManager.CreateObjectContext(obj);
            // Contexts from the table are parented to the global context, which
            // ObjectContext.RequireParent then skips.
            ctx.ParentContext = this;
            _contextTable.Add(obj, ctx);
        }

        return (IObjectContext<TObj>)ctx;
    }
    
    public IContext ContextFor(Expression<ObjectSelector> selector)
    {
        if (selector == null) throw new ArgumentNullException("selector");
        if (!_objectContexts.TryGetValue(selector, out var info))
        {
            // The selector is compiled once, at first registration, and its context is named after
            // the expression text.
            info = new ObjectContextInfo { 
                Context = new BaseContext($"Selector: {selector}"), 
                Selector = selector.Compile() 
            };
            _objectContexts[selector] = info;
        }

        return info.Context;
    }
    
    public IEnumerable<IContext> ExtensionsFor<TObj>(TObj instance) where TObj : class
    { 
        if (instance == null) throw new ArgumentNullException("instance");
        // Every selector runs against the instance each time the lazy result is enumerated.
        return _objectContexts.Values.Where(a => a.Selector(instance)).Select(a => a.Context);
    }

    public override string Name => "Global";
    
    #region Info Class
    internal class ObjectContextInfo
    {
        public ObjectSelector Selector { get; internal set; }

        public IContext Context { get; internal set; }

        public override string ToString()
        {
            return Context.ToString();
        }
    }
    #endregion 
}
