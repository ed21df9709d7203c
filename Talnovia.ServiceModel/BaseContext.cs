/*
 * Resolves service requests from this context's own implement rules first and then from its parent
 * chain, and caches the first answer for each request. Require checks the cache, falls back to
 * RequireAll (rules, then parent), throws when a Required service is missing, and stores the
 * result. Implement puts new rules at the front and clears the cache, and changing ParentContext
 * clears it too. Instances that report IsDisposed through IDisposable2 are purged from the cache,
 * from the per-rule service records and from the rule itself wherever they are met. A set of rules
 * being evaluated stops any rule from re-entering itself while it resolves.
 */
namespace Talnovia.ServiceModel;

public class BaseContext : IContext
{
    /// <summary>
    /// Rules are kept newest first because Implement inserts at index 0; the field stays null until
    /// the first rule arrives.
    /// </summary>
    private IList<IImplementRule> _rules;
    /// <summary>
    /// Per-rule record of the instance stored for that rule, filled lazily by GetServiceInfo and
    /// keyed by the rule object.
    /// </summary>
    private Dictionary<IImplementRule, ServiceInfo> _services;
    /// <summary>
    /// A null value may be stored for a miss, but Require only returns non-null entries, so a
    /// cached miss resolves again on the next call.
    /// </summary>
    private Dictionary<IServiceRequest, IServiceInfo> _cache;
    /// <summary>
    /// Holds the rules whose evaluation is in progress; RequireRules skips any rule already here,
    /// which stops recursion when a rule's factory requires its own service type again.
    /// </summary>
    private HashSet<IImplementRule> _rulesEvalStack;

    private IContext _parentContext;
    private readonly string _name;

    public BaseContext(String name = null)
    {
        _name = name;
        // The global context is the root and takes no parent; every other context attaches to
        // whatever Context.Current is at construction time.
        if (this is not IGlobalContext)
        {
            ParentContext = Context.Current;  
        }
        
    }

    /// <summary>
    /// Empties the collections in place but keeps the parent link and name; collections never
    /// created stay null.
    /// </summary>
    public void Reset()
    {
        if (_services != null)
            _services.Clear();
        if(_cache !=null)
            _cache.Clear();
        if(_rulesEvalStack != null)
            _rulesEvalStack.Clear();
        if(_rules !=null)
            _rules.Clear();
    }

    #region Service Resolving

    /// <summary>
    /// For example, a second Require with an equal request returns the cached info without running
    /// any rule, unless its instance now reports disposed, in which case ClearDisposed drops the
    /// entry and resolution runs again.
    /// </summary>
    public virtual IServiceInfo Require(IServiceRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        if (_cache != null)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(request, out var info) && info != null &&
                    !ClearDisposed(info.Instance))
                    return info;
            }    
        }

        // FirstOrDefault stops the lazy sequence at the first hit, so later rules and the parent
        // chain are never evaluated once a local rule answers.
        var ret = RequireAll(request).FirstOrDefault();
        if (ret == null && request.MatchFlags(RequireFlags.Required))
            throw new ServiceNotFoundException(this, request.ServiceType);

        return Cache(request, ret); //cache null if not found
    }

    /// <summary>
    /// Lazy sequence of local rule results followed by parent results; nothing is resolved until it
    /// is enumerated.
    /// </summary>
    public virtual IEnumerable<IServiceInfo> RequireAll(IServiceRequest request)
    {
        return RequireRules(request).Concat(RequireParent(request));
    }

    /// <summary>
    /// A New request gets nothing here because it asks for a fresh instance; disposed instances are
    /// skipped and purged. The snapshot lets the dictionary change while the caller consumes the
    /// sequence.
    /// </summary>
    protected IEnumerable<IServiceInfo> RequireExistings(IServiceRequest request)
    {
        if (_services != null && !request.MatchFlags(RequireFlags.New))
        {
            foreach (var kvp in _services.ToArray())
            {
                if (kvp.Value.Instance != null &&
                    request.MatchService(kvp.Value.Instance.GetType()) &&
                    !ClearDisposed(kvp.Value.Instance))
                    yield return kvp.Value;
            }
        }
        
    }
    
    /// <summary>
    /// Returns true only when the instance implements IDisposable2 and reports disposed; it then
    /// removes the first cache entry pointing at it, nulls the matching stored record's Instance
    /// and clears the first rule holding it, so the next resolution builds a new one. A null
    /// instance fails the pattern and returns false.
    /// </summary>
    protected bool ClearDisposed(object instance)
    {
        if (instance is IDisposable2 d && d.IsDisposed)
        {
            if (_cache != null)
            {
                lock (_cache)
                {
                    var rem = _cache.Where(a => a.Value != null && a.Value.Instance == instance).Select(a => a.Key)
                        .FirstOrDefault();
                    if (rem != null)
                        _cache.Remove(rem);    
                }
            }
            
            if (_services != null)
            {
                var ss = _services.Where(a => a.Value.Instance == instance).Select(a => a.Value).FirstOrDefault();
                if (ss != null) ss.Instance = null;
            }

            if (_rules != null)
            {
                var rs = _rules.Where(a => a.Instance == instance).FirstOrDefault();
                if (rs != null) rs.ClearInstance();
            }
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// For each matching rule not already in progress, yields in one of three ways: an AdaptContext
    /// rule produces an object whose own context is queried; a New request or NoStore rule gets a
    /// fresh, unstored instance; otherwise the rule's stored record is reused or filled.
    /// </summary>
    protected IEnumerable<IServiceInfo> RequireRules(IServiceRequest request)
    {
        // The snapshot lets Implement change the rule list while this iterator is suspended at a
        // yield.
        foreach (var rule in Rules().ToArray())
        {
            // Because this is an iterator, the lock stays held across each yield until the
            // consumer asks for the next item.
            lock (rule)
            {
                if (IsMatch(rule, request))
                {
                    // Check EvalStack
                    _rulesEvalStack ??= new HashSet<IImplementRule>();
                    if (!_rulesEvalStack.Contains(rule))
                    {
                        try
                        {
                            // The finally removes the rule even when the consumer stops early,
                            // since disposing the iterator runs it; otherwise a rule left after
                            // FirstOrDefault would be skipped on every later request.
                            _rulesEvalStack.Add(rule);

                            if (rule.MatchFlags(ImplementFlags.AdaptContext))
                            {
                                var ret = GetOrCreateInstance(request, rule);
                                if (ret != null)
                                {
                                    // The adapted object itself is not returned; the same request
                                    // runs against the context attached to it, and those results
                                    // are passed on.
                                    foreach (var svc in ret.Context().RequireAll(request))
                                        yield return svc;
                                }
                            }
                            else if (request.MatchFlags(RequireFlags.New) || rule.MatchFlags(ImplementFlags.NoStore))
                            {
                                var ret = CreateInstance(request, rule);
                                if (ret != null)
                                    yield return new ServiceInfo()
                                    {
                                        ServiceType = rule.ServiceType,
                                        Source = rule,
                                        Context = this,
                                        Instance = ret
                                    };
                            }
                            else
                            // according to the logic of MatchFlags(ImplementFlags.AdaptContext) beside, 
                            // this part could not be reached when the ImplementFlags.AdaptContext is true
                            {
                                // The record is keyed by rule in _services, so the same instance
                                // is handed out across requests until it is disposed or replaced.
                                var info = GetServiceInfo(rule);
                    
                                ClearDisposed(info.Instance);
                                if (info.Instance == null)
                                {
                                    // An Existing request only takes an instance the rule already
                                    // holds and never calls the factory; any other request goes
                                    // through GetOrCreateInstance.
                                    if (!request.MatchFlags(RequireFlags.Existing))
                                        info.Instance = GetOrCreateInstance(request, rule);
                                    else
                                        info.Instance = rule.Instance;
                                }
                                if (info.Instance != null)
                                    yield return info;  
                            }
                        }
                        finally 
                        {
                            _rulesEvalStack?.Remove(rule);
                        }
                    }
                }
            }    
        }
    }

    /// <summary>
    /// A Local request stops at this context; otherwise the parent's full RequireAll follows.
    /// </summary>
    protected virtual IEnumerable<IServiceInfo> RequireParent(IServiceRequest request)
    {
        if (!request.MatchFlags(RequireFlags.Local) && ParentContext != null)
        {
            foreach (var svc in ParentContext.RequireAll(request))
                yield return svc;
        }
    }

    #endregion
    
    ////// Providers
    
    public bool HasService(IServiceRequest request)
    {
        // Only checks whether some rule matches, without creating instances or asking the parent.
        return Rules().Any(a => IsMatch(a, request));
    }
    
    public virtual IEnumerable<IServiceInfo> LocalServices()
    {
        // As a side effect, creates empty service records for rules that had none.
        return Rules().Select(a => GetServiceInfo(a));
    }
    
    ////// API
    public virtual IEnumerable<IImplementRule> Rules()
    {
        return _rules ?? Enumerable.Empty<IImplementRule>();
    }
    
    /// <summary>
    /// Replaces any rule with the same ServiceType and drops its stored record without disposing
    /// its instance; the new rule goes first so RequireRules tries it before older ones.
    /// </summary>
    public virtual void Implement(IImplementRule rule)
    {
        if (rule == null) throw new ArgumentNullException(nameof(rule));
        if(_rules == null)
            _rules = new List<IImplementRule>();

        var existing = _rules.FirstOrDefault(a => a.ServiceType == rule.ServiceType);
        if (existing != null)
        {
            _rules.Remove(existing);
            _services?.Remove(existing);
        }
        _rules.Insert(0, rule);
        OnNewRule(rule);
    }

    public virtual void InitServices()
    {
        
    }

    #region Private methods

    /// <summary>
    /// The rule's own Instance wins unless it is disposed; a newly created object is not assigned
    /// back to the rule.
    /// </summary>
    protected virtual object GetOrCreateInstance(IServiceRequest request, IImplementRule rule)
    {
        ClearDisposed(rule.Instance);
        if (rule.Instance != null) return rule.Instance;
        return CreateInstance(request, rule);
    }

    /// <summary>
    /// Discards a factory result that is not assignable to the requested type, except for
    /// AdaptContext rules, whose object only serves as a host for its context. ObjectContext rules
    /// get that object's context reparented to this context.
    /// </summary>
    protected virtual object CreateInstance(IServiceRequest request, IImplementRule rule)
    {
        var value = rule.CreateInstance(this, request);
        if (value != null && !rule.MatchFlags(ImplementFlags.AdaptContext) &&
            !ServiceManager.IsAssignableFromGeneric(request.ServiceType, value.GetType()))
            return null;

        if (value != null && rule.MatchFlags(ImplementFlags.ObjectContext))
        {
            value.Context().ParentContext = this;
        }
           
        return value;
    }

    /// <summary>
    /// Creates the record on first use with no Instance; callers fill it in.
    /// </summary>
    protected virtual ServiceInfo GetServiceInfo(IImplementRule rule)
    {
        _services ??= new Dictionary<IImplementRule, ServiceInfo>();

        if (!_services.TryGetValue(rule, out var info))
        {
            info = new ServiceInfo()
            {
                ServiceType = rule.ServiceType,
                Source = rule,
                Context = this
            };
            _services[rule] = info;
        }

        return info;
    }

    protected virtual void InvalidateCache()
    {
        if (_cache != null)
        {
            lock (_cache)
            {
                _cache.Clear();
            }    
        }
    }

    /// <summary>
    /// Null info is cacheable; info without a ServiceType, from a NoStore rule, or answering a New
    /// request is not.
    /// </summary>
    protected virtual bool CanCache(IServiceRequest request, IServiceInfo info)
    {
        if (info == null) return true;
        if(info.ServiceType == null) return false;
        if(info.Source is IImplementRule rule && rule.MatchFlags(ImplementFlags.NoStore))
            return false;
        if(request.MatchFlags(RequireFlags.New))
            return false;
        return true;
    }
    
    /// <summary>
    /// Lazily creates the cache; the result is returned whether or not it was stored.
    /// </summary>
    protected virtual IServiceInfo Cache(IServiceRequest request, IServiceInfo info)
    {
        if (CanCache(request, info) == false)
        {
           return info; 
        }
        
        _cache ??= new Dictionary<IServiceRequest, IServiceInfo>();
        lock (_cache)
        {
            _cache[request] = info;    
        }
        
        return info;
    }

    protected virtual bool IsMatch(IImplementRule rule, IServiceRequest request)
    {
        return rule.IsMatch(this, request);
    }
    #endregion
    
    /// <summary>
    /// Any new rule can change what earlier requests resolve to, so the whole cache is dropped.
    /// </summary>
    protected virtual void OnNewRule(IImplementRule rule)
    {
        InvalidateCache();
    }
    
    protected virtual void OnParentContextChanged()
    {
        InvalidateCache();
    }
    
    #region Explicit Service Provider
    /// <summary>
    /// A null result from Require gives a null service.
    /// </summary>
    object System.IServiceProvider.GetService(Type serviceType)
    {
        return Require(ServiceRequest.Create(serviceType))?.Instance;
    }
    #endregion

    public IContext ParentContext
    {
        get => _parentContext;
        set
        {
            // Assigning the same parent again skips cache invalidation.
            if (_parentContext == value) return;
            _parentContext = value;
            OnParentContextChanged();
        }
    }
    #region Dispose
    /// <summary>
    /// Only instances held in _services are handled; unknown instances are ignored. The instance is
    /// disposed, its record removed, the whole cache invalidated, and the rule cleared if it held
    /// that same object.
    /// </summary>
    public void DisposeService(object instance)
    {
        if (_services == null) return;
        // The nullable cast makes FirstOrDefault return null, rather than a default pair, when
        // nothing matches.
        var ss = _services.Where(a => a.Value.Instance == instance).Select(a => (KeyValuePair<IImplementRule, ServiceInfo>?)a).FirstOrDefault();
        if (ss?.Value.Instance != null)
        {
            (ss.Value.Value.Instance as IDisposable)?.Dispose();
            _services.Remove(ss.Value.Key);
            InvalidateCache();
            if (ss.Value.Key.Instance == instance) ss.Value.Key.ClearInstance();
        }
    }
    /// <summary>
    /// Disposes every stored instance that implements IDisposable, then drops all state; lazily
    /// created collections are rebuilt if the context is used again.
    /// </summary>
    public void Dispose()
    {
        if (_services != null)
        {
            foreach (var disposable in _services.Values.Select(a => a.Instance).OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }

        _services = null;
        _rules = null;
        _cache = null;
        _rulesEvalStack = null;
        _parentContext = null;
    }
    #endregion

    #region Diagnostics
    public override String ToString()
    {
        return "Context '" + Name + "'";
    }

    /// <summary>
    /// Falls back to the runtime type name when no name was given.
    /// </summary>
    public virtual string Name => _name ?? GetType().Name;
    #endregion
}
