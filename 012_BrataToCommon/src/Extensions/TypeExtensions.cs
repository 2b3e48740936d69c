/*
 * Renders a type's public static properties and their values as one string, such as "Foo: [A:1]".
 */
using System;
using System.Linq;


namespace BrataTo.Common.Extensions
{
    public static class TypeExtensions
    {
        public static string MakeStaticToString(this Type type)
        {
            // The target is null because static getters need no instance.
            var props = ToStringHelper.GetPropsOnObj(type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).AsEnumerable(), null).ToList();
            return ToStringHelper.MakeToStringFromPairs(type, props);
        }
    }
}
