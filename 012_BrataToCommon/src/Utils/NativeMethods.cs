/*
 * Declares native calls into user32, oleacc and gdi32 for bringing a window forward, walking
 * accessibility trees, reading role and state names and freeing GDI handles. Because PreserveSig
 * is false, AccessibleObjectFromWindow throws on a failing HRESULT instead of returning it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;

namespace BrataTo.Common.Utils
{
    /// <summary>Windows accessibility (oleacc), GDI and window (user32) calls used by the shared code and the add-ins.</summary>
    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// SizeParamIndex = 2 makes cChildren the length of the output array; pcObtained returns
        /// how many entries were actually filled.
        /// </summary>
        [DllImport("oleacc.dll")]
        internal static extern int AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] IAccessible[] rgvarChildren,
            ref int pcObtained);

        /// <summary>
        /// Writes the role name into the buffer, up to the given capacity.
        /// </summary>
        [DllImport("oleacc.dll", CharSet = CharSet.Unicode)]
        internal static extern uint GetRoleText(uint dwRole, StringBuilder lpszRole, uint cchRoleMax);

        [DllImport("oleacc.dll", CharSet = CharSet.Unicode)]
        internal static extern uint GetStateText(MSAAStateConstants dwStateBit, StringBuilder lpszStateBit, uint cchStateBitMax);

        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        internal static extern object AccessibleObjectFromWindow(IntPtr hwnd, uint dwObjectID, ref Guid riid);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
