/*
 * Represents a half-open character range from Start up to but not including End. It supports
 * overlap testing, merging into a covering range, value equality, and ordering by start and then
 * by end. GetText cuts the range out of a string and throws when the range falls outside it.
 */
using System;

namespace BrataTo.Analysis
{
    public class Span : IComparable<Span>
    {
        public int Start { get; set; }
        public int End { get; set; }

        public Span(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Length => End - Start;

        public bool DoesOverlap(Span span)
        {
            // Strict comparisons mean touching spans such as (0,3) and (3,5) do not overlap.
            return Start < span.End && span.Start < End;
        }

        /// <summary>
        /// Returns the smallest span that covers both, including any gap between them: (0,2) and
        /// (5,7) give (0,7).
        /// </summary>
        public Span Merge(Span other)
        {
            int start = Math.Min(Start, other.Start);
            int end = Math.Max(End, other.End);
            return new Span(start, end);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = (Span)obj;
            return Start == other.Start && End == other.End;
        }

        public override int GetHashCode()
        {
            return (17 * 17 + Start) * 17 + End;
        }

        public int CompareTo(Span other)
        {
            int startComparison = Start.CompareTo(other.Start);
            return startComparison != 0 ? startComparison : End.CompareTo(other.End);
        }

        public string GetText(string text)
        {
            if (Start >= 0 && End <= text.Length)
            {
                return text.Substring(Start, End - Start);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Span is out of bounds of the provided text.");
            }
        }
    }
}
