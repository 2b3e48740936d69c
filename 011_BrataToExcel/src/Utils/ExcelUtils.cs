/*
 * Static helpers for the Excel add-in. They probe for cell edit mode, bring Excel's window to the
 * foreground, and save and restore the Caps, Num and Scroll Lock states. GetLockKeysState captures
 * the three keys as flags, and RestoreLockKeysState later toggles back each key whose state now
 * differs from that capture.
 */
using System;
using System.Collections.Immutable;
using log4net;
using Microsoft.Office.Interop.Excel;
using BrataTo.Common.Utils;
using Control = System.Windows.Forms.Control;
using Keys = System.Windows.Forms.Keys;

namespace BrataTo.Excel.Utils
{
    internal static class ExcelUtils
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelUtils));

        /// <summary>
        /// The order matches the Caps, Num, Scroll flags array in RestoreLockKeysState, which pairs
        /// the two by index.
        /// </summary>
        private static readonly ImmutableArray<string> LOCK_KEYS = ImmutableArray.Create("{CAPSLOCK}", "{NUMLOCK}", "{SCROLLLOCK}");

        [Flags]
        public enum LockKeyState
        {
            Caps = 1,
            Num = 2,
            Scroll = 4
        }

        private static bool IsEditMode(Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                // Assigning Calculation to itself changes no setting. Any COMException from the
                // assignment is taken to mean Excel is in edit mode.
                application.Calculation = application.Calculation;
                return false;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return true;
            }
        }

        public static void SetFocusToExcelGrid(Microsoft.Office.Interop.Excel.Application app)
        {
            NativeMethods.SetForegroundWindow(NativeMethods.GetDesktopWindow());
            NativeMethods.SetForegroundWindow((IntPtr)app.Hwnd);
        }

        public static LockKeyState GetLockKeysState() 
        {
            LockKeyState currentState = default;
            if (Control.IsKeyLocked(Keys.CapsLock))
            {
                currentState |= LockKeyState.Caps;
            }
            if (Control.IsKeyLocked(Keys.NumLock))
            {
                currentState |= LockKeyState.Num;
            }
            if (Control.IsKeyLocked(Keys.Scroll))
            {
                currentState |= LockKeyState.Scroll;
            }
            return currentState;
        }

        /// <summary>
        /// Sent keys can toggle the lock keys; each one now differing from the saved state is
        /// toggled back.
        /// </summary>
        public static void RestoreLockKeysState(LockKeyState state)
        {
            // XOR keeps only the keys that differ. For example, saved Caps|Num (3) against a
            // current Num (2) gives 1, so only Caps Lock is toggled.
            var changed = GetLockKeysState() ^ state;
            var flags = new[] { LockKeyState.Caps, LockKeyState.Num, LockKeyState.Scroll };
            for (int i = 0; i < flags.Length; i++)
            {
                if ((changed & flags[i]) != 0)
                    Globals.ThisAddIn.Application.SendKeys(LOCK_KEYS[i], true);
            }
        }
    }
}
