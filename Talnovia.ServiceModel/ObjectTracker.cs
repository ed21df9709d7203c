/*
 * Keeps a shared set of registered objects; registering an object twice, or removing one never
 * registered, has no effect.
 */
using System.Collections.Generic;

namespace Talnovia.ServiceModel
{
    public static class ObjectTracker
    {
        public static void Register(object instance)
        {
            Instances.Add(instance);
        }

        public static void Unregister(object instance)
        {
            Instances.Remove(instance);
        }

        public static ICollection<object> Instances = new HashSet<object>();
    }
}
