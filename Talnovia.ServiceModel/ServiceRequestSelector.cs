/*
 * A predicate over a context and a service request, deciding whether it applies.
 */
namespace Talnovia.ServiceModel;

public delegate bool ServiceRequestSelector(IContext context, IServiceRequest request);
