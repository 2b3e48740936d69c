using System.Collections.Generic;

namespace BrataTo.Common.Templates.EARS
{
    /// <summary>The EARS patterns that combine several keywords.</summary>
    public static class EarsTemplate
    {
        /// <summary>Description shown in the menu, mapped to the template inserted.</summary>
        public static readonly IReadOnlyDictionary<string, string> COMPLEX_TEMPLATE_STRINGS = new Dictionary<string, string>
        {
            ["State-driven and event-driven"] = "While <precondition(s)>, when <trigger>, the <system name> shall <system response>",
            ["State-driven and unwanted behavior"] = "While <precondition(s)>, if <trigger>, then the <system name> shall <system response>",
            ["Optional feature and event-driven"] = "Where <feature is included>, when <trigger>, the <system name> shall <system response>",
            ["Optional feature and state-driven"] = "Where <feature is included>, while <precondition(s)>, the <system name> shall <system response>",
        };
    }
}
