using System;
using WordTools = Microsoft.Office.Tools.Word;

namespace BrataTo.Word.BrataToDocument
{
    partial class WordDocument : IDisposable
    {
        public WordTools.Document Document { get; }
    }
}
