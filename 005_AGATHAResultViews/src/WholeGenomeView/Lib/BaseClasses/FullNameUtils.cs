using System;
using System.Linq.Expressions;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.BaseClasses
{
    /// <summary>
    /// Names of members taken from expressions, e.g. GetMemberName&lt;C&gt;(c => c.Location) is
    /// "Location".
    /// </summary>
    public static class FullNameUtils
    {
        public static string GetMemberName<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;
            // value-type members are boxed to object, which wraps them in a conversion
            if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression does not name a member.", nameof(expression));
        }
    }
}
