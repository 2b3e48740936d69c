using System;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Utils;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.RequirementMarking;
using BrataTo.IdentityManagement;

namespace BrataTo.Excel.Utils
{
    /// <summary>
    /// Checks for dependents of the base checker and adds checks for if a proper requirements column is selected and all requirements already have assigned ids
    /// </summary>
    internal class ExcelSnapshotEnabledStateService : SnapshotEnabledStateServiceBase
    {
        private readonly ExcelMarkingControl _excelMarkingControl;
        private readonly NameBindingManager _nameBindingManager;

        public ExcelSnapshotEnabledStateService(ConnectionManager connectionManager, ConfigurationManager configurationManager, IDocumentSaveStateService requirementsSaveStateService, ExcelMarkingControl excelMarkingControl, ServerFeatures serverFeatures, NameBindingManager nameBindingManager) : base(connectionManager, configurationManager, requirementsSaveStateService, serverFeatures)
        {
            _excelMarkingControl = excelMarkingControl ?? throw new ArgumentNullException(nameof(excelMarkingControl));
            _nameBindingManager = nameBindingManager ?? throw new ArgumentNullException(nameof(nameBindingManager));
        }

        /// <summary>
        /// Adds two conditions to the base checks: an ID column is chosen, and every marked
        /// requirement has an ID.
        /// </summary>
        public override bool CanCreateSnapshot()
        {
            return base.CanCreateSnapshot() && _excelMarkingControl.HasIdColumn && _nameBindingManager.AllReqsHaveId;
        }

        public override string GetSnapshotInfoMessage()
        {
            // The specific hints apply only when the base reports no reason. The ID-column check
            // comes first, so if both conditions fail only that message is shown.
            if (GetSnapshotDisabledReason() == SnapshotDisabledReason.None)
            {
                if (!_excelMarkingControl.HasIdColumn)
                {
                    return "Please select an ID column on the marking screen to enable snapshots.";
                }
                if (!_nameBindingManager.AllReqsHaveId)
                {
                    return "All marked requirements must have an ID to enable snapshots.";
                }
            }
            return base.GetSnapshotInfoMessage();
        }
    }
}
