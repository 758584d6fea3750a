/*
 * Splits both strings into runs of digits and runs of other characters and compares them pair by
 * pair. The first unequal pair decides. When one string runs out first, the string with fewer
 * characters left sorts first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace StopMotionStudio.Util
{
    /// <summary>
    /// Orders names as a person would: runs of digits compare by their value, so "Movie 2" comes
    /// before "Movie 10"; other text compares by the given culture, ignoring case.
    /// </summary>
    public class NaturalOrderComparator : IComparer<string>
    {
        private readonly CompareInfo compareInfo;

        public NaturalOrderComparator(CompareInfo compareInfo)
        {
            this.compareInfo = compareInfo;
        }

        public int Compare(string x, string y)
        {
            // A null sorts before any string, and two nulls are equal.
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int ix = 0, iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                bool digitX = char.IsDigit(x[ix]), digitY = char.IsDigit(y[iy]);
                // A run goes on while each character is the same kind, digit or not, as its first
                // character.
                int endX = ix, endY = iy;
                while (endX < x.Length && char.IsDigit(x[endX]) == digitX) endX++;
                while (endY < y.Length && char.IsDigit(y[endY]) == digitY) endY++;
                string partX = x.Substring(ix, endX - ix), partY = y.Substring(iy, endY - iy);

                int result;
                if (digitX && digitY)
                {
                    // Leading zeros are dropped, so "007" equals "7". Then the longer digit string
                    // is the larger number: "9" against "10" has lengths 1 and 2, so 9 sorts
                    // first.
                    string numberX = partX.TrimStart('0'), numberY = partY.TrimStart('0');
                    result = numberX.Length != numberY.Length ? numberX.Length.CompareTo(numberY.Length) : string.CompareOrdinal(numberX, numberY);
                }
                else
                {
                    // A digit run against a text run, or two text runs, compare as text in the
                    // given culture.
                    result = compareInfo.Compare(partX, partY, CompareOptions.IgnoreCase);
                }
                if (result != 0)
                {
                    return result;
                }
                ix = endX;
                iy = endY;
            }
            return (x.Length - ix).CompareTo(y.Length - iy);
        }
    }
}
