namespace BrataTo.Common.Utils
{
    public interface IDocumentSaveStateService
    {
        /// <summary>True when the document has no unsaved changes.</summary>
        bool IsDocumentSaved();
    }
}
