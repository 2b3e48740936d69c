namespace BrataTo.Word.Main
{
    internal sealed partial class WordDocumentServiceContext
    {
        /// <summary>The VSTO host item of the document; its Disposed event tears the context down.</summary>
        private readonly Microsoft.Office.Tools.Word.Document _hostDocument;
    }
}
