/*
 * Empty static class; it declares no members.
 */
using System.Linq.Expressions;

namespace Talnovia.ServiceModel
{
    public static class ImplementRule
    {
    }
}
