/*
 * Shows the post-auto-find window modally, telling it whether any requirements were found.
 */
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Finder
{
    public static class AfterAutoFindDialog
    {
        static public void Show(bool requirementsFound, IWin32Window owner = null)
        {
            AfterAutoFindWindow.ShowModal(requirementsFound, owner);
        }
    }
}
