/*
 * Lets any Type fetch its object context through Context.Global.ForType.
 */
using System;

namespace Talnovia.ServiceModel
{
    public static class TypeExtensions
    {
        public static IObjectContext<Type> Context(this Type type)
        {
            return ServiceModel.Context.Global.ForType(type);
        }
    }
}
