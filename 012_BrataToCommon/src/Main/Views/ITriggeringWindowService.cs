using System.Windows.Forms;
using Microsoft.Office.Core;

namespace BrataTo.Common.Main.Views
{
    /// <summary>Maps ribbon callbacks and host windows to owner windows and window ids.</summary>
    public interface ITriggeringWindowService
    {
        IWin32Window GetFromRibbonControl(IRibbonControl control);

        IWin32Window GetFromContext(object context);

        int GetWindowId(object window);

        IWin32Window GetCurrentWindow();
    }
}
