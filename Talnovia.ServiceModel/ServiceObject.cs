/*
 * Base class for objects that own a lazily created object context, register service
 * implementations and extensions in it, and release it on disposal. The first read of LocalContext
 * creates the context through ServiceManager. Implement and ExtendBy add rules that select only
 * this object's own LocalContext. Dispose runs once, calling DisposeWork, then raising Disposed,
 * then removing the object from ObjectTracker.
 */
using System;
using System.Runtime.Serialization;

namespace Talnovia.ServiceModel
{
    public abstract class ServiceObject : IServiceObject
                                        , IServiceRequestHandler, IDisposable2
    {
        private IObjectContext _context;
        private Boolean _isDisposed;

        public event EventHandler Disposed;

        #region IServiceRequestHandler

        public virtual Object RequireLocal(IServiceRequest request)
        {
            // Null means this object supplies nothing locally; subclasses override this to answer
            // requests.
            return null;
        }

        #endregion

        #region IInitializable

        public virtual void InitServices()
        { }

        #endregion

        #region ObjectTracker

        protected void TrackInstance()
        {
            // Tracking is opt-in, but Dispose unregisters every object whether or not it was
            // tracked.
            ObjectTracker.Register(this);
        }

        #endregion

        #region Implement

        protected void Implement<TService>(Func<TService> selector)
            where TService : class
        {
            // The selector delegate is called by the factory, not here, and the flags mark the
            // rule as singleton and local.
            LocalContext.Implement(new GenericImplementRule()
            {
                ServiceType = typeof(TService),
                Selector = (ctx, req) => ctx == LocalContext,
                Factory = (ctx, req) => selector(),
                Flags = ImplementFlags.Singleton | ImplementFlags.Local
            });
        }

        #endregion

        #region Extend

        protected ObjectContextBuilder<TObj> Extend<TObj>()
            where TObj : class
        {
            return new ObjectContextBuilder<TObj>(LocalContext);
        }

        protected void ExtendBy(IExtension extension)
        {
            // The extension is first bound to this object, then its context is parented under
            // LocalContext, and only then is it passed to LocalContext.ImplementAll.
            extension.Bind(this);
            extension.Context().ParentContext = LocalContext;
            LocalContext.ImplementAll(extension);
        }

        protected void ExtendBy<TExtension>()
            where TExtension : IExtension
        {
            // Registers a factory instead of an instance: on each call, the generic extension type
            // is closed over this object's type and the target's type, then created and bound to
            // the context's Target.
            LocalContext.Implement(new GenericImplementRule()
            {
                ServiceType = typeof(TExtension),
                Selector = (ctx, req) => ctx == LocalContext,
                TargetType = this.GetType(),
                Factory = (ctx, req) =>
                {
                    var target = (ctx as IObjectContext).Target;
                    var extInstance = (IExtension)Context.CreateInstance(
                                       ServiceManager.CreateGenericService(
                                       typeof(TExtension), this.GetType(), target.GetType()));
                    extInstance.Bind(target);
                    return extInstance;
                },
                Flags = ImplementFlags.AdaptContext
            });
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // The flag turns repeated calls into no-ops, so the cleanup, the event and the
            // unregistering each happen at most once.
            if (_isDisposed)
                return;
            _isDisposed = true;
            DisposeWork();
            Disposed?.Invoke(this, null);
            ObjectTracker.Unregister(this);
        }

        protected virtual void DisposeWork()
        {
            // Because the field is cleared, a later read of LocalContext creates a new context.
            _context?.Dispose();
            _context = null;
            _isDisposed = true;
        }

        #endregion

        #region Properties

        [IgnoreDataMember]
        public IObjectContext LocalContext
        {
            get
            {
                if (_context == null)
                    _context = ServiceManager.CreateObjectContext(this);
                return _context;
            }
            set { _context = value; }
        }

        [IgnoreDataMember]
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
