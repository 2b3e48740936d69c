/*
 * Declares two internal enums whose members name causes for deleting or adding content controls,
 * separating user requests from Word actions such as undo/redo, cut and paste.
 */
using System.Windows;
using Microsoft.Office.Interop.Word;
using BrataTo.Word.RequirementMarking;
using Word = Microsoft.Office.Interop.Word;

namespace BrataTo.Word.ContentControls
{
    internal enum DeleteEventReason
    {
        UserRequest,
        UndoRedoInWord,
        DeleteCutInWord,
        UserDelete,
        ContentControlBeingDeleted,
        ContentControlRemoved,
        ContentControlCutBetween
    }

    internal enum AddEventReason
    {
        Loading,
        UserRequest,
        UndoRedoInWord,
        PasteInWord
    }
}
