/*
 * Converts managed strings into the null-terminated UTF-8 form the native calls read.
 */
namespace SELDENO.QwlAnalyzer;

using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

public class StringUtils
{
    static readonly UTF8Encoding _rustEncoding = new UTF8Encoding(false);

    internal static GCHandle WriteUTF8CStr(string input)
    {
        using (var ms = new MemoryStream())
        {
            using (var sw = new StreamWriter(ms, _rustEncoding))
            {
                sw.Write(input);
                sw.Write('\0');
                sw.Flush();
                // The buffer is pinned so its address stays fixed. `GetBuffer` may return spare
                // bytes past the terminator, which readers ignore. For example, "ab" becomes 61 62
                // 00. The caller must call `Free`.
                return GCHandle.Alloc(ms.GetBuffer(), GCHandleType.Pinned);
            }
        }
    }
}
