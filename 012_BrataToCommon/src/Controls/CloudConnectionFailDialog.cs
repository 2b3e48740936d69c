/*
 * Shows a cloud connection error dialog built from the CloudErrorMessage resource template, filled
 * in with the given message.
 */
using BrataTo.Common.Extensions;
using BrataTo.Controls;
using BrataTo.Telemetry;
using System.Windows.Forms;

namespace BrataTo.Common.Controls;

public static class CloudConnectionFailDialog
{
    public static bool? Show(string message)
    {
        var content = FormResources.CloudErrorMessage.FormatWith(message);
        // The caption reuses the AuthErrorCloud resource.
        return QvsMessageDialog.ShowErrorDialog(content, FormResources.AuthErrorCloud);
    }
}
