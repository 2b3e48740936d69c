namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Choice made in the glossary import confirmation. Cancel is the default, so closing the
    /// window cancels. The dialog answers Import and the glossary view asks for
    /// ProceedWithoutExport: both name the same choice.
    /// </summary>
    public enum ImportConfirmResult
    {
        Cancel,
        Import,
        Export,
        ProceedWithoutExport = Import
    }
}
