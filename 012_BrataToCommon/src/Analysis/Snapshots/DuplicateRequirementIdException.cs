using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>
    /// Thrown when the analyzed requirements set contains more than one entry with the
    /// same display ID (e.g. the same requirement ID in more than one section). Such a
    /// payload cannot satisfy the snapshot service's uniqueness requirement, so we fail
    /// early with a clear list of the offending IDs rather than as a generic server 400.
    /// </summary>
    public class DuplicateRequirementIdException : Exception
    {
        /// <summary>
        /// Default cap for the message list; also used whenever a caller passes a cap below one.
        /// </summary>
        private const int DEFAULT_MAX_SHOWN = 10;

        /// <summary>
        /// The de-duplicated display IDs (in order of first occurrence) that appear on more than one requirement.
        /// </summary>
        public IReadOnlyList<string> DuplicateIds { get; } = new ReadOnlyCollection<string>(new List<string>());

        /// <summary>
        /// Internal (for the payload factory) so the ID list and the message are always built together; the ID list is kept as
        /// given, with no copy or sort.
        /// </summary>
        internal DuplicateRequirementIdException(List<string> duplicateIds) : base(BuildMessage(duplicateIds))
        {
            DuplicateIds = new ReadOnlyCollection<string>(duplicateIds);
        }

        /// <summary>
        /// Standard exception constructors leave DuplicateIds as the empty list set by its
        /// initializer, never null.
        /// </summary>
        public DuplicateRequirementIdException() : base() { }

        public DuplicateRequirementIdException(string message) : base(message) { }

        public DuplicateRequirementIdException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Formats the duplicate IDs as a comma-separated list, capped at <paramref name="maxShown"/>
        /// with a trailing "(and N more)" so the UI stays readable when many IDs collide.
        /// </summary>
        public string FormatDuplicateIds(int maxShown = DEFAULT_MAX_SHOWN)
        {
            // A zero or negative cap would show nothing, so it falls back to the default instead.
            if (maxShown < 1)
            {
                maxShown = DEFAULT_MAX_SHOWN;
            }

            if (DuplicateIds.Count <= maxShown)
            {
                return string.Join(", ", DuplicateIds);
            }

            var shown = string.Join(", ", DuplicateIds.Take(maxShown));
            // With 13 IDs and a cap of 10, this gives the first ten followed by "(and 3 more)".
            return $"{shown} (and {DuplicateIds.Count - maxShown} more)";
        }

        private static string BuildMessage(List<string> duplicateIds)
        {
            // The exception message lists every ID with no cap; use FormatDuplicateIds for UI
            // text.
            return $"Snapshot payload cannot be built: {duplicateIds.Count} requirement display ID(s) " +
                   $"appear on more than one requirement: {string.Join(", ", duplicateIds)}";
        }
    }
}
