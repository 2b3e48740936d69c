using BrataTo.Analysis;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrataTo.Excel.Main
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// This class is used to restore the formatting of a section of an Excel cell after the cell has been reformatted.
	/// Excel applies formatting to the entire cell when the cell is reformatted, so we need to restore the formatting of the section that was not reformatted.
	/// However, the section that was reformatted keeps any changes (e.g. bold, italic, underline, etc.) that were applied to it during the reformatting.
	/// This class will store the formatting of the entire cell, and then when the cell is reformatted, it will restore the formatting of the sections that were not reformatted.
	/// Only the sections that changed during the reformatting will have their formatting updated to the new formatting.
	/// Currently implemented to restore the following formatting:
	/// - Color
	/// - Bold
	/// - Italic
	/// - Underline
	/// </summary>
	internal class ExcelRangeFormat : IComparable<ExcelRangeFormat>
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExcelRangeFormat));
		private static readonly int OLE_BLACK = ColorTranslator.ToOle(Color.Black);
		public List<FormatData> formatDataList;
		private Excel.Range _range;
		private Span _span;

		public Span Span { get => _span; set => _span = value; }
		public Excel.Range Range { get => _range; set => _range = value; }

		/// <summary>
		/// This constructor will store the formatting of the entire cell, and then when the cell is reformatted, it will restore the formatting of the sections that were not reformatted.
		/// Only the sections that changed during the reformatting will have their formatting updated to the new formatting.
		/// It breaks up the cell into words and stores the formatting of each word.
		/// (Words include any character it can't split words on, like punctuation. These count for the purpose of splitting up the cell into words.)
		/// This is much quicker than storing the formatting of each character, but it has the potential to restore formatting incorrectly if a section of a word has different formatting than the rest of the word.
		/// </summary>
		/// <param name="range">The cell being reformatted</param>
		/// <param name="span">The section of the cell that is being reformatted</param>
		internal ExcelRangeFormat(Excel.Range range, Span span)
		{
			formatDataList = new List<FormatData>();

			// Each chunk is captured separately, so one failed chunk is logged and skipped while
			// the rest are kept. A failure outside those blocks, such as reading a boundary
			// character, stops the capture, and only the chunks already stored are kept.
			try
			{
				Range = range;
				Span = span;
				int start = span.Start;
				int end = start;

				while (end < span.End)
				{
					// The section is broken up by word boundaries.
					if (CharAtIndexIsWordBoundary(range, end))
					{
						int len = end - start;
						// The boundary is at the start
						if (len <= 0)
						{
							try
							{
								// In this case, there is nothing to add to the formatting for the boundary.
								// Immediately add the boundary, and move the start and end indices to the next character.
								Excel.Characters boundary = range.get_Characters(end + 1, 1);
								formatDataList.Add(new FormatData(boundary));
							}
							catch (Exception e)
							{
								_logger.Error("Failed to get boundary character at index {end}", e);
							}
							
							// A boundary right after another boundary, or at the very start of the
							// span, is stored alone as its own 1-character chunk, with no empty
							// word before it.
							end++;
							start = end;
							continue;
						}
						try
						{
							// The word covers positions start..end-1, so it starts at 1-based
							// start + 1 and has length end - start. For example, with start = 3
							// and end = 7, Characters(4, 4) is taken.
							Excel.Characters word = range.get_Characters(start + 1, len);
							formatDataList.Add(new FormatData(word));
						}
						catch (Exception e)
						{
							_logger.Error("Failed to get word from {start} to {end}", e);
						}

						try
						{
							Excel.Characters boundary = range.get_Characters(end + 1, 1);
							formatDataList.Add(new FormatData(boundary));
						}
						catch (Exception e)
						{
							_logger.Error("Failed to get boundary character at index {end}", e);
						}

						end++;
						start = end;
						continue;
					}
					end++;
				}

				// The text after the last boundary has no closing separator, so it is stored here.
				// It is empty when the span ends with a boundary, or when the span itself is
				// empty.
				int lastLen = span.End - start;
				// The word is empty
				if (lastLen <= 0)
				{
					return;
				}
				try
				{
					Excel.Characters lastWord = range.get_Characters(start + 1, lastLen);
					formatDataList.Add(new FormatData(lastWord));
				}
				catch (Exception e)
				{
					_logger.Error("Failed to get last word from {start} to {end}", e);
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error creating ExcelRangeFormat", e);
			}
		}

		private bool CharAtIndexIsWordBoundary(Excel.Range range, int index)
		{
			// Span positions are 0-based, but Excel Characters are 1-based, so index + 1 addresses
			// the character at that span position.
			char c = range.get_Characters(index + 1, 1).Text[0];

			return IsWordBoundary(c);
		}

		private bool IsWordBoundary(char c)
		{
			// Only separators and punctuation split words. Other characters, including control
			// characters, stay inside a word.
			return Char.IsSeparator(c) || Char.IsPunctuation(c);
		}

		public void RestoreFormatting()
		{
			foreach (FormatData data in formatDataList)
			{
				data.RestoreFormatting();
			}
		}

		public bool OverlapsSpanInRange(Excel.Range range, Span span)
		{
			// Formats on different cells never overlap, even when their spans do.
			if (!Range.Equals(range))
			{
				return false;
			}
			return Span.DoesOverlap(span);
		}

		/// <summary>
		/// Ordering uses only Span, so formats from different cells with equal spans compare as
		/// equal.
		/// </summary>
		int IComparable<ExcelRangeFormat>.CompareTo(ExcelRangeFormat other)
		{
			return Span.CompareTo(other.Span);
		}
	}

	/// <summary>
	/// This class is composed of a group of characters and their formatting.
	/// Excel changes formatting for the whole group when it changes formatting for a part of the group.
	/// This class is used to store the formatting of a group of characters before they are changed, so that we can restore the formatting later.
	/// </summary>
	internal class FormatData
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FormatData));
		private static readonly int OLE_BLACK = ColorTranslator.ToOle(System.Drawing.Color.Black);
		public Excel.Characters Characters;
		public int Color;
		public bool IsBold;
		public bool IsItalic;
		public int UnderlineStyle;

		public FormatData(Excel.Characters characters)
		{
			Characters = characters;

			Excel.Font font = characters.Font;

			// A mixed selection reads back as DBNull, not a value. The chunk then falls back to
			// black, not bold, not italic and no underline. The Color value arrives as a double,
			// so it is unboxed to double before the cast to int.
			Color = !DBNull.Value.Equals(font.Color) ? (int)(double)font.Color : OLE_BLACK;
			IsBold = !DBNull.Value.Equals(font.Bold) ? font.Bold : false;
			IsItalic = !DBNull.Value.Equals(font.Italic) ? font.Italic : false;
			UnderlineStyle = !DBNull.Value.Equals(font.Underline) ? font.Underline : (int)Excel.XlUnderlineStyle.xlUnderlineStyleNone;
		}

		public void RestoreFormatting()
		{
			// Writing all four properties back on each chunk applies the captured look to the
			// whole chunk. Per-character differences inside a word are therefore lost.
			Excel.Font font = Characters.Font;

			font.Color = Color;
			font.Bold = IsBold;
			font.Italic = IsItalic;
			font.Underline = UnderlineStyle;
		}
	}
}
