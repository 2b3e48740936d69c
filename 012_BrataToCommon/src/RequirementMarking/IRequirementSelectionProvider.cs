using System;
using BrataTo.Analysis;

namespace BrataTo.Common.RequirementMarking
{
    /// <summary>The requirement the cursor is in, in one host window.</summary>
    public interface IRequirementSelectionProvider
    {
        Requirement Selection { get; }

        /// <summary>The last requirement that was selected, kept after the cursor leaves it.</summary>
        Requirement LastSelection { get; }

        event EventHandler<Requirement> SelectionChanged;

        void SelectRequirement(string id);

        /// <summary>Commits an edit in progress so the requirement text is current.</summary>
        void FlushCurrentEdit();
    }
}
