namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Outcome of adding or editing a phrase in a phrase list.
    /// </summary>
    public enum EPhraseListModifyResult
    {
        Ok,
        DuplicateInternal,
        DuplicateExternal
    }
}
