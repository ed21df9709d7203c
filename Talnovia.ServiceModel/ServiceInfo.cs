/*
 * Holds one service entry's context, type, instance, source, and whether that instance is being
 * created.
 */
using System;

namespace Talnovia.ServiceModel
{
    public class ServiceInfo : IServiceInfo
    {
        #region Properties

        public IContext Context { set; get; }
        public Type ServiceType { set; get; }
        public Object Instance { set; get; }
        public IServiceSource Source { set; get; }
        public Boolean IsCreating { set; get; }

        #endregion
    }
}
