/*
 * A predicate over any object; IGlobalContext.ContextFor takes it as an expression.
 */
namespace Talnovia.ServiceModel;

public delegate bool ObjectSelector(object obj);
