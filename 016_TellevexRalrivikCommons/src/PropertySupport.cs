using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Helpers for naming properties through expressions instead of strings.
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Gets the name of the property that the expression reads, e.g. "Symbol" for
        /// <c>() => Symbol</c>.
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="propertyExpression">expression reading one property</param>
        /// <returns>the property name</returns>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // A value-type property read through Func<object> is wrapped in a conversion.
            Expression body = propertyExpression.Body;
            var unary = body as UnaryExpression;
            if (unary != null && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            var memberExpression = body as MemberExpression;
            var property = memberExpression == null ? null : memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The expression does not read a property.", "propertyExpression");
            }

            return property.Name;
        }
    }
}
