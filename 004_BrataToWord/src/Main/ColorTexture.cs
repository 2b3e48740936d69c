/*
 * Snapshots the shading foreground color and texture of one Word range when constructed, and
 * RestoreFormatting writes them back. The object owns the range: it releases it on Dispose, or
 * when construction fails before rethrowing. Each Shading object it reads is released right after
 * use.
 */
using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Common.Utils;
using System;

namespace BrataTo.Word.Main
{
    using Word = Microsoft.Office.Interop.Word;

    internal class ColorTexture : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ColorTexture));
        public Word.Range Range;
        public WdColor Color;
        public WdTextureIndex TextureIdx;

        public ColorTexture(Word.Range range)
        {
            Range = range;
            Word.Shading shading = null;
            try
            {
                shading = range.Shading;
                Color = shading.ForegroundPatternColor;
                TextureIdx = shading.Texture;
            }
            catch
            {
                // Constructor failed; don't leave a dangling RCW in the collection.
                ComUtils.ReleaseComObjects(range);
                Range = null;
                throw;
            }
            finally
            {
                // The Shading object is released whether or not reading it succeeded, while the
                // range stays held for a later restore.
                ComUtils.ReleaseComObjects(shading);
            }
        }

        public void RestoreFormatting()
        {
            // Dispose sets Range to null, so restoring a disposed snapshot does nothing.
            if (Range is null)
                return;

            Word.Shading shading = null;
            try
            {
                shading = Range.Shading;
                shading.ForegroundPatternColor = Color;
                shading.Texture = TextureIdx;
            }
            finally
            {
                ComUtils.ReleaseComObjects(shading);
            }
        }

        /// <summary>
        /// Releases the underlying range COM object.
        /// </summary>
        public void Dispose()
        {
            ComUtils.ReleaseComObjects(this.Range);
            // Clearing the field makes later RestoreFormatting calls return at once.
            this.Range = null;
        }
    }
}
