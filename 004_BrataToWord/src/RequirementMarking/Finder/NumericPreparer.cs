/*
 * Normalizes requirement text so paragraph prefixes that differ only in numbering compare equal.
 * Each run of up to three digits becomes one character, offset from '☀' by its value. The bulk
 * PrepareText records, in a shared static set, the positions where the selected paragraphs carry
 * different numbers. PreparePrefix then writes '#' at those positions, so calls made after a bulk
 * PrepareText, including those from StartsWithRule, depend on the set it left behind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BrataTo.Common.Extensions;

namespace BrataTo.Word.RequirementMarking.Finder
{
    static class NumericPreparer
    {
        /// <summary>
        /// Regex number find string.
        /// </summary>
        private const string NUMBER_REGEX = "[0-9][0-9]?[0-9]?";
        /// <summary>
        /// Unicode code block for any character.
        /// https://en.wikipedia.org/wiki/Miscellaneous_Symbols
        /// </summary>
        private static readonly char UNICODE_RESERVED_RANGE_START = '☀';
        /// <summary>
        /// Each of the next initializers advances this counter, so their textual order matters.
        /// After the post-increment it holds 1, then 1 + 999 = 1000, so the encoded range runs from
        /// '☀' + 0 to '☀' + 1000.
        /// </summary>
        private static readonly int NUMBER_OF_RESERVED_CHARACTERS = 0;
        private static readonly int MAX_NUMBER = 999;
        /// <summary>
        /// Character to replace a number when processing.
        /// </summary>
        private static readonly char NUMBER_0_CHARACTER = (char)(UNICODE_RESERVED_RANGE_START + NUMBER_OF_RESERVED_CHARACTERS++);
        private static readonly char NUMBER_MAX_CHARACTER = (char)(UNICODE_RESERVED_RANGE_START + (NUMBER_OF_RESERVED_CHARACTERS += MAX_NUMBER));
        /// <summary>
        /// Replacement character for any number.
        /// </summary>
        private const char NUMBER_REPLACE = '#';
        private static readonly int MAX_LENGTH_OF_IDENTIFIER_PREFIX = 25;

        /// <summary>
        /// True for characters produced by the digit encoding, e.g. "7" becomes '☀' + 7, which
        /// falls in range.
        /// </summary>
        private static bool IsNumber(char character)
        {
            return character >= NUMBER_0_CHARACTER && character <= NUMBER_MAX_CHARACTER;
        }

        private static ISet<int> commonNumberIndexis;
        public static IEnumerable<string> PrepareText(IEnumerable<string> requirementParagraphs)
        {
            // Reset on every bulk call; the positions found here stay in effect for later
            // PreparePrefix calls.
            commonNumberIndexis = new HashSet<int>();

            IEnumerable<Prefix> prefixes = requirementParagraphs.Select(x => new Prefix
            {
                CharArray = PreparePrefix(x.Truncate(MAX_LENGTH_OF_IDENTIFIER_PREFIX)).ToCharArray()
            });
            var positionPrefixNumber = new Dictionary<int, Dictionary<Prefix, char>>();
            foreach (var prefix in prefixes)
            {
                var count = Math.Min(MAX_LENGTH_OF_IDENTIFIER_PREFIX, prefix.Length);
                for (var i = 0; i < count; i++)
                {
                    if (!IsNumber(prefix[i]))
                    {
                        continue;
                    }

                    if (!positionPrefixNumber.TryGetValue(i, out var x))
                    {
                        x = new Dictionary<Prefix, char>();
                        positionPrefixNumber.Add(i, x);
                    }

                    x.Add(prefix, prefix[i]);
                }
            }

            foreach (var position in positionPrefixNumber.Keys)
            {
                // A position is marked only when the prefixes holding a number there disagree,
                // e.g. "R1 x" and "R2 y" mark index 1, while two copies of "R1 x" mark nothing.
                if (positionPrefixNumber[position].Values.Any(x => x != positionPrefixNumber[position].Values.First()))
                {
                    foreach (var id in positionPrefixNumber[position].Keys)
                    {
                        id[position] = NUMBER_REPLACE;
                        commonNumberIndexis.Add(position);
                    }
                }
            }
            // prefixes is a deferred query, so this runs PreparePrefix again with the index set
            // now filled. The '#' marks in the result come from that second pass, not from the
            // writes above.
            return prefixes.Select(x => new string(x.CharArray));
        }
        public static string PrepareText(string requirementText)
        {
            return PreparePrefix(requirementText.Truncate(MAX_LENGTH_OF_IDENTIFIER_PREFIX));
        }

        public static string PreparePrefix(string prefix)
        {
            var prefixChars = Regex
                 .Replace(prefix, NUMBER_REGEX, n =>
                 {
                     int number = int.Parse(n.Value, CultureInfo.InvariantCulture);
                     return ((char)(NUMBER_0_CHARACTER + number)).ToString(CultureInfo.InvariantCulture);
                 })
                 .ToCharArray();
            var max = 0;
            try
            {
                // Max throws on an empty set, which the catch turns into 0.
                max = commonNumberIndexis.Max();
            }
            catch
            {
                max = 0;
            }

            foreach (var position in commonNumberIndexis)
            {
                // All-or-nothing per string: if the largest marked index does not fit in this
                // text, no position is replaced.
                if (max < prefixChars.Length)
                {
                    prefixChars[position] = NUMBER_REPLACE;
                }
            }

            return new string(prefixChars);
        }
        private sealed class Prefix
        {
            public char[] CharArray;

            public int Length => CharArray.Length;

            public char this[int i]
            {
                get { return CharArray[i]; }
                set { CharArray[i] = value; }
            }
        }
    }
}
