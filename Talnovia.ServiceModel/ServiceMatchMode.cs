/*
 * Modes for IServiceRequest.MatchService; Default is used when none is given.
 */
namespace Talnovia.ServiceModel;

public enum ServiceMatchMode
{
    Default,
    Strict,
    Assignable,
    Extension,
    Similar,
    Reversed
}
