using System.Collections.Generic;

namespace BrataTo.Common.BrataToDocument
{
    /// <summary>The content of one marked requirement, as shown side by side in the similarity pane.</summary>
    public interface IRequirementContent
    {
        string Id { get; }

        string Text { get; }

        /// <summary>The text as RTF, keeping the document's formatting.</summary>
        string FormattedText { get; }

        /// <summary>Prefixes the configuration excludes from analysis.</summary>
        List<string> ExclusionPrefixes { get; set; }
    }
}
