/*
 * Wraps a service reference that is resolved from Context on first read when none was given, and
 * converts implicitly to and from the service type.
 */
using System;

namespace Talnovia.ServiceModel
{
    public delegate bool TypeSelector(Type type);

    public struct Service<TService>
                    where TService : class
    {
        TService _instance;
        public Service(TService instance)
        {
            _instance = instance;
        }

        public TService Instance
        {
            set { _instance = value; }
            get
            {
                // Because this is a struct, the resolved instance is cached only in the copy whose
                // getter ran, and a null result is looked up again on the next read.
                if(_instance == null)
                {
                    _instance = Context.Require<TService>(RequireFlags.None);
                }
                return _instance; 
            }
        }

        public static implicit operator TService(Service<TService> service)
        {
            return service.Instance;
        }

        public static implicit operator Service<TService>(TService instance)
        {
            return new Service<TService>(instance);
        }
    }
}
