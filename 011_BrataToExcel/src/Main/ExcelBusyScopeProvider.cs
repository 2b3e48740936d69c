/*
 * Puts Excel into a quiet state while a busy scope is open and restores it afterwards. OpenScope
 * can first commit a pending cell edit by sending Ctrl+Enter with the lock keys preserved, then
 * turns off screen updating, user input and alerts. CloseScope puts alerts back to the value
 * OpenScope saved, so it relies on OpenScope having run first.
 */
using BrataTo.Excel.Utils;
using BrataTo.Excel.Travel;
using BrataTo.Common.Main;
using System.Windows.Forms;

namespace BrataTo.Excel.Main
{
    public sealed class ExcelBusyScopeProvider : BusyScopeProvider
    {
        bool _origDisplayAlerts;

        protected override void OpenScope(bool shouldExitEditMode)
        {
            var app = Globals.ThisAddIn.Application;
            if (shouldExitEditMode)
            {
                Utils.ExcelUtils.LockKeyState state = Utils.ExcelUtils.GetLockKeysState();
                Globals.ThisAddIn.Application.SendKeys("^{ENTER}", true);
                Utils.ExcelUtils.RestoreLockKeysState(state);
                // Pumps pending messages so the sent keystroke takes effect before input is
                // switched off.
                System.Windows.Forms.Application.DoEvents();
            }
            app.ScreenUpdating = false;
            app.Interactive = false;
            _origDisplayAlerts = app.DisplayAlerts;
            app.DisplayAlerts = false;
        }

        protected override void ShowWaitCursor()
        {
        }

        protected override void CloseScope()
        {
            var app = Globals.ThisAddIn.Application;
            app.DisplayAlerts = _origDisplayAlerts;
            app.Interactive = true;
            app.ScreenUpdating = true;

        }
    }
}
