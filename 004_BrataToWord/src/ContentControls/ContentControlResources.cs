namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// Texts the add-in writes into content controls.
    /// </summary>
    internal static class ContentControlResources
    {
        /// <summary>Title of a requirement control whose ID lives in a separate visible-ID control.</summary>
        public static string LegacyRequirementTitle => "BrataTo Requirement";
    }
}
