/*
 * Removes requirement marks: those in the selection, every mark in the document, or those with the
 * given ids.
 */
using System.Collections.Generic;

namespace BrataTo.Common.RequirementMarking
{
    public interface IMarkingEraser
    {
        void EraseSelectedMarks();

        void EraseAllMarks();

        void EraseMarksById(IReadOnlyList<string> requirementIds);
    }
}
