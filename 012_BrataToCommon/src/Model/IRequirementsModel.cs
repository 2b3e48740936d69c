using System;
using System.Collections.Generic;
using BrataTo.Analysis;
using BrataTo.Common.Events;

namespace BrataTo.Common.Model
{
    /// <summary>
    /// The requirements marked in one document.
    /// </summary>
    public interface IRequirementsModel
    {
        /// <summary>Requirements were marked.</summary>
        event EventHandler<DocumentRequirementEventArgs> Added;
        /// <summary>Marks were removed.</summary>
        event EventHandler<DocumentRequirementEventArgs> Removed;
        /// <summary>Text, id or inclusion of requirements changed.</summary>
        event EventHandler<DocumentRequirementEventArgs> Updated;
        /// <summary>The text of requirements was edited.</summary>
        event EventHandler<DocumentRequirementEventArgs> Edited;

        int Count { get; }

        /// <summary>Requirements included in analysis.</summary>
        int IncludedCount { get; }

        bool HasRequirements();

        IReadOnlyList<DocumentRequirement> GetAllRequirements();

        IReadOnlyList<DocumentRequirement> GetRequirementsOfType(Func<DocumentRequirement, bool> predicate);

        DocumentRequirement GetRequirement(string officeId);

        Requirement GetRequirementByGuid(Guid analysisId);
    }
}
