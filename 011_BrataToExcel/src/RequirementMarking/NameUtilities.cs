using log4net;
using System;
using System.Globalization;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    public static class NameUtilities
    {
        /// <summary>
        /// Names carrying this prefix, together with the requirement tag in their comment, are
        /// treated as requirement marks.
        /// </summary>
        public const string REQUIREMENT_PREFIX = "SELDENO_QVS_";
        private static readonly ILog _logger = LogManager.GetLogger(typeof(NameUtilities));

        /// <summary>
        /// Determines whether a name is a requirement.
        /// </summary>
        /// <param name="name"> The name to check. </param>
        /// <returns> True if the name is a requirement, false otherwise. </returns>
        public static bool IsRequirement(this Excel.Name name)
        {
            // Reading a name that has been removed from the workbook throws a COM exception,
            // reported as not a requirement.
            try
            {
                if (name is null) return false;
                string nameName = name.Name;
                // Both the prefix and the comment tag must match; a user-made name that happens to
                // share the prefix is not taken as a requirement.
                return !string.IsNullOrEmpty(nameName)
                        && nameName.StartsWith(REQUIREMENT_PREFIX, StringComparison.Ordinal)
                        && string.Equals(name.Comment, NamedRanges.NamedRangeType.Requirement.Tag);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // when an invalid reference has been erased from the workbook
                return false;
            }
        }

        public static bool IsInvalidReference(this Excel.Name name)
        {
            if (name is null) throw new ArgumentNullException(nameof(name));
            // A name whose target cells or sheet were deleted refers to "#REF!" ("=Sheet!#REF!" or
            // "=#REF!$A$1").
            return name.Value.Contains("#REF!");
        }

        /// <summary>
        /// Generates a new unique name ID for a requirement.
        /// </summary>
        /// <returns> A new unique name ID. </returns>
        public static string GenerateNameId()
        {
            // The "N" format gives 32 hex digits with no hyphens, keeping the result a single
            // token after the prefix.
            return REQUIREMENT_PREFIX + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
        }
    }
}
