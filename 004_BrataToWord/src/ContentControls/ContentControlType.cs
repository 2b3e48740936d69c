using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// The kinds of content control the add-in puts in a document, told apart by their tag, with
    /// the background colour a requirement kind gets when background colouring is on.
    /// </summary>
    internal sealed class ContentControlType
    {
        private const string VISIBLE_ID_TAG_PREFIX = "BrataTo.RequirementId:";

        public static ContentControlType LegacyRequirement { get; } = new ContentControlType("BrataTo.Requirement", 0xCCF2D5);
        public static ContentControlType AutoIdRequirement { get; } = new ContentControlType("BrataTo.Requirement.AutoId", 0xCCF2D5);
        public static ContentControlType FoundRequirement { get; } = new ContentControlType("BrataTo.Requirement.Found", 0xE0E0E0);
        public static ContentControlType TemplatePlaceholder { get; } = new ContentControlType("BrataTo.TemplatePlaceholder", 0);
        public static ContentControlType PhraseInstance { get; } = new ContentControlType("BrataTo.PhraseInstance", 0);

        private ContentControlType(string tag, int bgr)
        {
            Tag = tag;
            Color = (WdColor)bgr;
        }

        public string Tag { get; }

        /// <summary>Background colour of the control's text (Word colours are BGR).</summary>
        public WdColor Color { get; }

        /// <summary>The requirement kind of a tag, or null for any other tag.</summary>
        public static ContentControlType RequirementTypeOf(string tag)
            => tag == LegacyRequirement.Tag ? LegacyRequirement
            : tag == AutoIdRequirement.Tag ? AutoIdRequirement
            : tag == FoundRequirement.Tag ? FoundRequirement
            : null;

        public static bool IsUsedControl(string tag)
            => IsRequirement(tag) || IsVisibleId(tag) || tag == TemplatePlaceholder.Tag || tag == PhraseInstance.Tag;

        public static bool IsUsedControl(ContentControl contentControl)
            => contentControl != null && IsUsedControl(contentControl.Tag);

        public static bool IsRequirement(string tag) => RequirementTypeOf(tag) != null;

        public static bool IsRequirement(ContentControl contentControl)
            => contentControl != null && IsRequirement(contentControl.Tag);

        /// <summary>A requirement the user marked or accepted, not one auto-find found and nobody checked.</summary>
        public static bool IsMarkedRequirement(string tag) => IsRequirement(tag) && tag != FoundRequirement.Tag;

        public static bool IsVisibleId(string tag) => tag != null && tag.StartsWith(VISIBLE_ID_TAG_PREFIX, System.StringComparison.Ordinal);

        public static bool IsVisibleId(ContentControl contentControl)
            => contentControl != null && IsVisibleId(contentControl.Tag);

        /// <summary>The tag of a visible-ID control carries the ID of its requirement's text control.</summary>
        public static string VisibleIdTagForId(string textControlId) => VISIBLE_ID_TAG_PREFIX + textControlId;

        public static string TextIdFromVisibleIdControl(string tag)
            => IsVisibleId(tag) ? tag.Substring(VISIBLE_ID_TAG_PREFIX.Length) : null;
    }
}
