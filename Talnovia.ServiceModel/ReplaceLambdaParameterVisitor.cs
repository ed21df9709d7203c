/*
 * Expression visitor that replaces one given parameter with another expression wherever it occurs.
 * Parameters are compared by reference, so a different parameter with the same name stays
 * untouched.
 */
using System.Linq.Expressions;

namespace Talnovia.ServiceModel
{
    public class ReplaceLambdaParameterVisitor : ExpressionVisitor
    {
        private readonly Expression _newParam;
        private readonly ParameterExpression _oldParam;

        public ReplaceLambdaParameterVisitor(ParameterExpression oldParam, Expression newParam)
        {
            _newParam = newParam;
            _oldParam = oldParam;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (node == _oldParam)
            {
                return _newParam;
            }

            return base.VisitParameter(node);
        }
    }
}
