/*
 * Lists an object's public instance properties as name and value pairs, leaving out the properties
 * that the given lambdas select, and wraps any value's text between two copies of a delimiter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrataTo.Common.Extensions
{
    public static class GenericExtensions
    {
        public static IEnumerable<KeyValuePair<string, object>> GetPropertyNameValuePairs<T>(this T obj, params Expression<System.Func<T, object>>[] ignoreProps)
        {
            IEnumerable<PropertyInfo> annotationProps = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).AsEnumerable();
            foreach (var ignoreProp in ignoreProps)
            {
                // A property of value type is boxed to object, so the lambda body is a conversion
                // around the member access; that conversion is stripped first.
                Expression body = ignoreProp.Body is UnaryExpression unary ? unary.Operand : ignoreProp.Body;
                if (!(body is MemberExpression memberExpression) || !(memberExpression.Member is PropertyInfo propertyInfo))
                {
                    throw new System.ArgumentException("ignoreProp must be a property");
                };
                // Filters stack lazily, and each loop pass captures its own propertyInfo, so every
                // excluded property stays excluded.
                annotationProps = annotationProps.Where(prop => prop != propertyInfo);
            }
            return ToStringHelper.GetPropsOnObj(annotationProps, obj);
        }

        /// <summary>
        /// For example, "abc".Wrap('"') gives "\"abc\"".
        /// </summary>
        public static string Wrap<T>(this T obj, object wrap)
        {
            return $"{wrap}{obj}{wrap}";
        }
    }
}
