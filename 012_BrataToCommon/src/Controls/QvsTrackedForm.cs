/*
 * Base for forms that keep a modal navigation telemetry scope open from the moment they are shown
 * until they close or are disposed. Each subclass supplies the location to report.
 */
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using BrataTo.Telemetry;
using System;
using System.Windows.Forms;

namespace BrataTo.Common.Controls;

public abstract class QvsTrackedForm : QvsForm
{
    private IDisposable? _navigationScope;

    protected abstract NavigationLocation ModalNavigationLocation { get; }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // If the form is shown again, Begin first ends the scope left over from the earlier
        // showing.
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
            _navigationScope = DialogNavigationScope.End(_navigationScope);
        }
        base.Dispose(disposing);
    }
}
