using System.Collections.Generic;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>The notices the user asked not to see again, valid for one add-in version.</summary>
    public sealed class DismissalState
    {
        public DismissalState(string version, List<string> ids)
        {
            Version = version;
            DismissedIds = ids ?? new List<string>();
        }

        public string Version { get; }

        public IEnumerable<string> DismissedIds { get; }
    }
}
