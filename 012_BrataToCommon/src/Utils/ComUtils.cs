/*
 * Releases every COM object among the given arguments once, skipping nulls and any non-COM
 * objects.
 */
using System.Runtime.InteropServices;

namespace BrataTo.Common.Utils
{
    public static class ComUtils
    {
        public static void ReleaseComObjects(params object[] objects)
        {
            foreach (var obj in objects)
            {
                if (obj != null && Marshal.IsComObject(obj))
                {
                    // Decrements the wrapper's reference count by one per call.
                    Marshal.ReleaseComObject(obj);
                }
            }
        }
    }
}
