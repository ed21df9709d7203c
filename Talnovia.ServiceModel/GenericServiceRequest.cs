/*
 * Describes a request for a service by type, flags and an optional rule filter, and tests whether
 * given flags or an implementation type satisfy it.
 */
using System;
using System.Text;

namespace Talnovia.ServiceModel
{
    public struct GenericServiceRequest : IServiceRequest
    {

        #region MatchFlags

        public bool MatchFlags(RequireFlags flags)
        {
            // Every bit in flags must also be set in Flags, so passing RequireFlags.None always
            // matches.
            return (Flags & flags) == flags;
        }

        #endregion

        #region MatchService

        public bool MatchService(Type implementationType, ServiceMatchMode mode = ServiceMatchMode.Strict)
        {
            return ServiceManager.IsMatch(ServiceType, implementationType, mode);
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("REQUEST for '").Append(DiagnosticUtils.FormatType(ServiceType, false)).Append("'");
            // Flags are appended only when some are set, so a plain request shows just the type
            // name.
            if (Flags != RequireFlags.None)
                sb.Append(" ").Append(Flags);
            return sb.ToString();
        }

        #endregion

        #region Properties

        public Type ServiceType { set; get; }
        public RequireFlags Flags { set; get; }
        public Func<IImplementRule, bool> Filter { set; get; }

        #endregion
    }


}
