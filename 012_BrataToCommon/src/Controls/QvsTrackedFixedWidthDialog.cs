/*
 * Base for fixed-width dialogs that keeps a modal navigation telemetry scope open while the dialog
 * is on screen. The scope starts once the form is shown, at the location the subclass supplies,
 * and ends when the form closes.
 */
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using BrataTo.Telemetry;
using System;
using System.Windows.Forms;

namespace BrataTo.Common.Controls;

public abstract class QvsTrackedFixedWidthDialog : QvsFixedWidthDialog
{
    private IDisposable? _navigationScope;

    protected abstract NavigationLocation ModalNavigationLocation { get; }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        _navigationScope = DialogNavigationScope.Begin(_navigationScope, ModalNavigationLocation);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _navigationScope = DialogNavigationScope.End(_navigationScope);
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Covers a dialog disposed without closing. A scope already ended is null here, so it
            // is not disposed twice.
            _navigationScope = DialogNavigationScope.End(_navigationScope);
        }
        base.Dispose(disposing);
    }
}
