/*
 * Exceptions for service lookups; the not-found form builds its message from the requested type
 * and the provider's class.
 */
using System;

namespace Talnovia.ServiceModel;

public class ServiceException : Exception
{
    public ServiceException(IServiceProvider provider, string message) : base(message)
    {
    }
}

//-----------------------------------------
// Specific errors for service utility

public class ServiceNotFoundException : ServiceException
{
    /// <summary>
    /// Both serviceType and provider are dereferenced while formatting, so neither may be null.
    /// </summary>
    public ServiceNotFoundException(IServiceProvider provider, Type serviceType)
        : base(provider, $"Cannot find service {serviceType.FullName} in {provider.GetType().Name}")
    {
    }
}
