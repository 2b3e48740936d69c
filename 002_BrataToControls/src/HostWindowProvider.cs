using System;
using System.Windows;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace BrataTo.Controls
{
    /// <summary>
    /// Joins WPF windows to the Office host's (WinForms) windows: ownership and centring.
    /// </summary>
    public static class HostWindowProvider
    {
        /// <summary>
        /// Makes the host window the owner of the WPF window and centres it there; without an
        /// owner the window is centred on the screen.
        /// </summary>
        public static void CenterOnHost(this Window window, IWin32Window owner)
        {
            if (owner != null && owner.Handle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = owner.Handle;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// The WPF window as an owner for WinForms dialogs.
        /// </summary>
        public static IWin32Window AsOwner(this Window window)
        {
            return new HandleOwner(new WindowInteropHelper(window).Handle);
        }

        private sealed class HandleOwner : IWin32Window
        {
            public HandleOwner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
