/*
 * Reads property values by reflection into name and value pairs and renders those pairs as "Type:
 * [Name:value, ...]".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BrataTo.Common.Extensions
{
    public static class ToStringHelper
    {
        public static IEnumerable<KeyValuePair<string, object>> GetPropsOnObj(IEnumerable<PropertyInfo> props, object obj)
        {
            // Select is deferred, so the getters run only when the result is enumerated and run
            // again on every enumeration.
            return props.Select(prop =>
            {
                object value = null;
                try
                {
                    // A getter that throws, or an indexed property, leaves value null, which looks
                    // the same as a real null.
                    value = prop.GetValue(obj);
                }
                catch (Exception)
                {
                }
                return new KeyValuePair<string, object>(prop.Name, value);
            });
        }

        public static string MakeToStringFromPairs(Type type, IList<KeyValuePair<string, object>> props)
        {
            var sb = new StringBuilder(type.Name + ": [");

            for (var i = 0; i < props.Count; i++)
            {
                var pair = props[i];
                object value = pair.Value;

                // Null prints as the word null, strings are quoted, and any other value uses its
                // own ToString, so Name "x" and Count 2 give Foo: [Name:"x", Count:2].
                if (value == null) { value = "null"; }

                else if (value is string valStr) { value = valStr.Wrap('"'); }

                sb.Append("{0}:{1}".FormatWith(pair.Key, value));
                // The separator is skipped after the last pair, so an empty list gives "Foo: []".
                if (i < props.Count - 1) { sb.Append(", "); }
            }

            return sb.Append("]").ToString();
        }
    }
}
