/*
 * Builds a GenericServiceRequest from a type and flags, leaving Filter null; the debugger steps
 * over this method.
 */
using System;
using System.Diagnostics;

namespace Talnovia.ServiceModel
{
    public static class ServiceRequest
    {
        [DebuggerStepThrough]
        static public IServiceRequest Create(Type serviceType, RequireFlags flags = RequireFlags.None)
        {
            return new GenericServiceRequest()
            {
                ServiceType = serviceType,
                Flags = flags
            };
        }
    }
}
