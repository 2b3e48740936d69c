using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.Main;

namespace BrataTo.Excel.Utils
{
    /// <summary>
    /// Raises events when the Excel cell editor window enters or leaves edit mode.
    /// </summary>
    public class ExcelEditModeEventPublisher : NativeWindow, IDisposable, IEditModeEventPublisher
    {
        #region Local fields
        /// <summary>
        /// Serialises Disposing so Dispose and the finalizer cannot both release the handle.
        /// </summary>
        private         object        _lock = new object();
        private volatile bool         _isDisposed;

        /// <summary>
        /// Last observed editor state. Events fire only when this flips, never twice in a row for
        /// the same state.
        /// </summary>
        private        bool           _isEditorWindowActive;

        #endregion

        #region Private types
        /// <summary>
        /// Win32 windows messages that we are interested in.
        /// More info at http://msdn2.microsoft.com/en-us/library/ms644927.aspx
        /// </summary>
        private class Win32
        {
            public enum WM
            {
                WM_WINDOWPOSCHANGED = 0x0047,// http://msdn2.microsoft.com/en-us/library/ms632677.aspx
                WM_STYLECHANGED     = 0x007D // http://msdn2.microsoft.com/en-us/library/ms632633.aspx
            }

            /// <summary>
            /// Retrieves a handle to a window whose class name and window name match the specified strings. The function searches child windows, beginning with the one following the specified child window. 
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr FindWindowEx(IntPtr hWnd, IntPtr hChild, string strClassName, string strName);

            /// <summary>
            /// Retrieves the visibility state of the specified window.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool IsWindowVisible(IntPtr hWnd);

            /// <summary>
            /// Determines whether the specified window is enabled for mouse and keyboard input.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool IsWindowEnabled(IntPtr hWnd);
        }
        #endregion

        #region Events

        public event EventHandler EditModeOn;
        public event EventHandler EditModeOff;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// A zero handle skips subclassing, so no events are ever raised and IsExcelInEditMode
        /// stays false.
        /// </summary>
        internal ExcelEditModeEventPublisher(IntPtr editorWindow)
        {
            if (editorWindow != IntPtr.Zero)
            {
                InitObservation(editorWindow);
            }
        }

        public bool IsExcelInEditMode => _isEditorWindowActive;

        public ExcelEditModeEventPublisher(Microsoft.Office.Interop.Excel.Application excelApp)
        {
            if (excelApp == null)
            {
                throw new ArgumentNullException(nameof(excelApp));
            }

            // Looks for the XLDESK child of Excel's main window, then the EXCEL6 window under it.
            // The constructor throws if either is not found.
            IntPtr excelWindHandle = Win32.FindWindowEx(new IntPtr(excelApp.Hwnd), IntPtr.Zero, "XLDESK", string.Empty);

            if (excelWindHandle != IntPtr.Zero)
            {
                IntPtr thisEditorWindow = Win32.FindWindowEx(excelWindHandle, IntPtr.Zero, "EXCEL6", string.Empty);
                if (thisEditorWindow != IntPtr.Zero)
                {
                    InitObservation(thisEditorWindow);
                    return;
                }
            }
            throw new Exception("Unfortunatelly, Excel editor window cannot be detected!");
        }

        /// <summary>
        /// AssignHandle routes the window's messages through WndProc. The immediate check sets the
        /// starting state and raises EditModeOn at once if the editor is already showing.
        /// </summary>
        private void InitObservation(IntPtr editorWindow)
        {
            AssignHandle(editorWindow);
            CheckWindowState();
        }

        /// <summary>
        /// Runs on the finalizer thread, which is why Disposing takes the lock.
        /// </summary>
        ~ExcelEditModeEventPublisher()
        {
            Disposing();
        }

        protected void Disposing()
        {
            lock (_lock)
            {
                // Repeated calls are no-ops once the handle has been released.
                if (_isDisposed) return;

                ReleaseHandle();
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Disposing();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Win32 message intercepting

        /// <summary>
        /// Show/hide and move arrive as WM_WINDOWPOSCHANGED, and enable/disable as WM_STYLECHANGED.
        /// Both re-check the state, and the base call always runs so the window keeps its normal
        /// behaviour.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            switch ((Win32.WM)message.Msg)
            {
                case Win32.WM.WM_WINDOWPOSCHANGED:
                    CheckWindowState(); 
                    break;
                case Win32.WM.WM_STYLECHANGED:

                    CheckWindowState(); 
                    break;
            }
            // we must be sure not to skip anything
            base.WndProc(ref message);
        }

        private void CheckWindowState()
        {
            // Edit mode means the editor window is both visible and enabled; either one alone
            // counts as off.
            bool visibleAndEnabled = Win32.IsWindowVisible(Handle) && Win32.IsWindowEnabled(Handle);

            if (visibleAndEnabled)
            {
                if (!_isEditorWindowActive)
                {
                    _isEditorWindowActive = true;
                    OnRaiseSafetyEvent(EditModeOn, new object[] { this, EventArgs.Empty});
                }
            }
            else
            {
                if (_isEditorWindowActive)
                {
                    _isEditorWindowActive = false;
                    OnRaiseSafetyEvent(EditModeOff, new object[] { this, EventArgs.Empty});
                }
            }
        }

        /// <summary>
        /// Helper method for safe event calling.
        /// </summary>
        /// <param name="eventHandler">Delegate of an event handler.</param>
        /// <param name="args">Array of event handler's arguments.</param>
        protected static void OnRaiseSafetyEvent(Delegate eventHandler, object[] args)
        {
            // Each subscriber is invoked separately and its exceptions are swallowed, so one
            // failing handler cannot stop the rest being notified.
            if (eventHandler == null) return;
            // all methods listed so far explicitly
            Delegate[] invocationList = eventHandler.GetInvocationList();

            if (invocationList == null) return;

            foreach (Delegate d in invocationList)
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch
                {
                    // we call method individually,trying to be sure everybody got notified in any case
                }
            }
        }
        #endregion

    }// eof public class ExcelEditModeEventPublisher.
}// eof namespace BrataTo.Excel.Utils
