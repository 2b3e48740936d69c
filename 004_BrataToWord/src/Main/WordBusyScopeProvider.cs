/*
 * Wraps busy work in Word. Opening a scope turns off screen updating and alerts and remembers the
 * previous alert level; closing it restores that level, resets the cursor and turns screen
 * updating back on.
 */
using BrataTo.Common.Main;

namespace BrataTo.Word.Main
{
    using Word = Microsoft.Office.Interop.Word;

    public sealed class WordBusyScopeProvider : BusyScopeProvider
    {

        protected override void OpenScope(bool shouldExitEditMode)
        {
            var app = Globals.ThisAddIn.Application;
            app.ScreenUpdating = false;
            _origDisplayAlerts = app.DisplayAlerts;
            app.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
        }

        protected override void ShowWaitCursor()
        {
            Globals.ThisAddIn.Application.System.Cursor = Word.WdCursorType.wdCursorWait;
        }

        protected override void CloseScope()
        {
            var app = Globals.ThisAddIn.Application;
            app.DisplayAlerts = _origDisplayAlerts;
            app.System.Cursor = Word.WdCursorType.wdCursorNormal;
            app.ScreenUpdating = true;
        }


        /// <summary>
        /// Set in OpenScope and read in CloseScope, so OpenScope must run before CloseScope.
        /// </summary>
        private Word.WdAlertLevel _origDisplayAlerts;
    }
}
