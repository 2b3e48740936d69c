namespace BrataTo.Common.BrataToDocument
{
    /// <summary>Tells whether the active document can carry BrataTo marks.</summary>
    public interface IDocStateChecker
    {
        bool IsActiveDocumentValid();
    }
}
