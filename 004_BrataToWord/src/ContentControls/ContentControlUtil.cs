/*
 * Sets the shading background color of a content control's text by going through its Range, then
 * Font, then Font.Shading, and releases each COM object it fetched in finally blocks.
 */
using System;
using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Common.Utils;

namespace BrataTo.Word.ContentControls
{
  public static class ContentControlUtil
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(ContentControlUtil));

    public static void SetContentControlBackgroundColor(ContentControl contentControl, WdColor color)
    {
      if (contentControl == null) throw new ArgumentNullException(nameof(contentControl));

      Range range = contentControl.Range;
      // The range fetched above is released even if this throws, and SetRangeBackgroundColor logs
      // its own failures rather than rethrowing them.
      try { SetRangeBackgroundColor(range, color); }
      finally { ComUtils.ReleaseComObjects(range); }
    }

    public static void SetRangeBackgroundColor(Range range, WdColor color)
    {
      if (range == null) throw new ArgumentNullException(nameof(range));

      // Both start as null so the finally block can be reached whether or not either getter
      // succeeded.
      Font font = null; Shading shading = null;
      try { font = range.Font; shading = font.Shading; shading.BackgroundPatternColor = color; }
      catch (Exception ex) { _logger.Error("Error occurred when setting background color for content control. ", ex); }
      finally { ComUtils.ReleaseComObjects(font, shading); }
    }
  }
}
