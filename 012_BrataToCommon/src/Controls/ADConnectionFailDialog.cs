/*
 * Shows an authentication error dialog whose text is the AuthErrorMessageQTS resource template
 * filled in with the given message.
 */
using BrataTo.Common.Extensions;
using BrataTo.Controls;
using System.Windows.Forms;

namespace BrataTo.Common.Controls
{
    public static class ADConnectionFailDialog
    {
        public static bool? Show(string message)
        {
            var content = FormResources.AuthErrorMessageQTS.FormatWith(message);
            // Passes the dialog's nullable result straight back to the caller.
            return QvsMessageDialog.ShowErrorDialog(content, FormResources.AuthErrorQTS);
        }
    }
}
