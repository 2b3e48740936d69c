/*
 * Gives WordSaveStateService a read-only field holding a VSTO Word document.
 */
using Microsoft.Office.Tools.Word;

namespace BrataTo.Word.Utils
{
    partial class WordSaveStateService
    {
        private readonly Document _document;
    }
}
