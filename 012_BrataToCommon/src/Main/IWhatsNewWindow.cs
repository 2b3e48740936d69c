using System.Windows.Forms;

namespace BrataTo.Common.Main
{
    /// <summary>The older "What's new" window of an add-in, shown modally over a host window.</summary>
    public interface IWhatsNewWindow
    {
        DialogResult ShowDialog(IWin32Window window);
    }
}
