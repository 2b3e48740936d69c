using System.Collections.Generic;
using BrataTo.Telemetry;

namespace BrataTo.Common.Model
{
    /// <summary>
    /// A screen of the task pane that follows the document's requirements.
    /// </summary>
    public interface IQvsView
    {
        /// <summary>Where telemetry says the user is while this view shows.</summary>
        NavigationLocation Location { get; }

        void UpdateView();
        void SetActive();
        void SetInactive();

        void HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements);
        void HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements);
        void HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements);
    }
}
