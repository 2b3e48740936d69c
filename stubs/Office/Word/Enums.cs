// Stand-in for the Word interop enums (Microsoft.Office.Interop.Word, Word PIA), with the values Word uses.
namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsMessageBox = -2, wdAlertsAll = -1 }

    public enum WdCursorType { wdCursorWait = 0, wdCursorIBeam = 1, wdCursorNormal = 2, wdCursorNorthwestArrow = 3 }

    public enum WdColor
    {
        wdColorAutomatic = -16777216,
        wdColorBlack = 0,
        wdColorYellow = 65535,
        wdColorWhite = 16777215,
        wdUndefined = 9999999
    }

    public enum WdTextureIndex { wdTextureNone = 0, wdTextureSolid = 1000 }

    public enum WdInformation { wdWithInTable = 12, wdInContentControl = 46 }

    public enum WdStoryType { wdMainTextStory = 1 }

    /// <summary>
    /// Only the rich-text and plain-text kinds exist here; Word also has others, such as picture,
    /// combo box, drop-down list and date controls.
    /// </summary>
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1 }

    public enum WdContentControlAppearance { wdContentControlBoundingBox = 0, wdContentControlTags = 1, wdContentControlHidden = 2 }

    public enum WdSelectionType
    {
        wdNoSelection = 0, wdSelectionIP = 1, wdSelectionNormal = 2, wdSelectionFrame = 3,
        wdSelectionColumn = 4, wdSelectionRow = 5, wdSelectionBlock = 6
    }

    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdCell = 12, wdRow = 10, wdTable = 15, wdStory = 6 }

    public enum WdViewType { wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3, wdWebView = 6 }

    public enum WdProtectionType { wdNoProtection = -1, wdAllowOnlyRevisions = 0, wdAllowOnlyComments = 1, wdAllowOnlyFormFields = 2, wdAllowOnlyReading = 3 }

    public enum WdListType
    {
        wdListNoNumbering = 0, wdListListNumOnly = 1, wdListBullet = 2, wdListSimpleNumbering = 3,
        wdListOutlineNumbering = 4, wdListMixedNumbering = 5, wdListPictureBullet = 6
    }

    public enum WdOutlineLevel
    {
        wdOutlineLevel1 = 1, wdOutlineLevel2, wdOutlineLevel3, wdOutlineLevel4, wdOutlineLevel5,
        wdOutlineLevel6, wdOutlineLevel7, wdOutlineLevel8, wdOutlineLevel9, wdOutlineLevelBodyText = 10
    }

    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatText = 2, wdFormatXMLDocument = 12 }
}
