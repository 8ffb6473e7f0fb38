/*
 * Splits text into lowercase tokens at a fixed set of separator characters, numbering non-empty
 * tokens from 1 with the number capped at 255.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PetitSearch.Analysis
{
    public class DefaultTokenizer
    {
        /// <summary>
        /// Sorted so IsSplitChar can reject characters outside the first-to-last range without
        /// scanning.
        /// </summary>
        public static readonly char[] SplitChars = new char[] { ' ', '(', ')', '[', ']', '{', '}', ',', '/', '\\', '|', ':', ';', '"', '*'}.OrderBy(c=>c).ToArray();

        private static bool IsSplitChar(char val)
        {
            if (val < SplitChars[0] || val > SplitChars[SplitChars.Length - 1])
            {
                return false;
            }

            foreach (var c in SplitChars)
            {
                if (c == val)
                {
                    return true;
                }
            }

            return false;
        }

        public static IList<AnalysisToken> Tokenize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<AnalysisToken>();
            }

            var retval = new List<AnalysisToken>();
            int c = 0;
            int start = 0;
            int tokenPosition = 0;

            foreach (var ch in text)
            {
                bool isSplitChar = IsSplitChar(ch);
                if (isSplitChar || c == text.Length - 1)
                {
                    // For "ab c", the space at index 2 gives "ab" (size 2), and the last index 3
                    // gives "c" (size 1).
                    var size = isSplitChar ? (c - start) : (c - start) + 1;
                    var val = text.Substring(start, size);
                    // Adjacent separators give size 0, so no empty token is added and the position
                    // stays.
                    if (size > 0)
                    {
                        // Positions past 255 stay 255 instead of wrapping in the byte cast.
                        retval.Add(new AnalysisToken(val.ToLowerInvariant(), (byte)Math.Min(tokenPosition + 1, byte.MaxValue), null, true));
                        tokenPosition++;
                    }
                    start = c + 1;
                }

                c++;
            }

            return retval;
        }
    }
}
