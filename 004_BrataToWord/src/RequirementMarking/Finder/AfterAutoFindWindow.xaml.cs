/*
 * Shows a modal notice after an auto-find run: ShowModal builds the window, centers it on the
 * given owner through CenterOnHost and blocks in ShowDialog until OK closes it. Ticking the
 * checkbox stores the inverted value in ShowAfterAutofindMsgDialog and saves the settings at once.
 */
using log4net;
using BrataTo.Common.Debugging;
using BrataTo.Controls;
using System;
using System.Windows;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal sealed partial class AfterAutoFindWindow
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AfterAutoFindWindow));

        private AfterAutoFindWindow(bool requirementsFound)
        {
            InitializeComponent();

            // The found-requirements text comes from the XAML and is replaced only when nothing
            // was found.
            if (!requirementsFound)
            {
                lblMessage.Text = Properties.Resources.AfterAutoFindNoReqsFoundDialog;
            }
        }

        private void ChkDoNotShowAgain_Changed(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set from OR (since we're displaying the inverted state of the checkbox).
                WordSystemSettings.Default.ShowAfterAutofindMsgDialog = !chkDoNotShowAgain.IsChecked.GetValueOrDefault();
                WordSystemSettings.Default.Save();
            }
            catch (Exception ex)
            {
                // Save failures go to HandleUnknownException, so no exception leaves the event
                // handler.
                ex.HandleUnknownException(_logger, "ChkDoNotShowAgain_Changed");
            }

        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        internal static void ShowModal(bool requirementsFound, System.Windows.Forms.IWin32Window owner = null)
        {
            AfterAutoFindWindow window = new AfterAutoFindWindow(requirementsFound);
            window.CenterOnHost(owner);
            window.ShowDialog();
        }
    }
}
