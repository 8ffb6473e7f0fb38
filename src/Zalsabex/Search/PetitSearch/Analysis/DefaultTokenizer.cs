/*
 * Splits text into lowercase tokens at a fixed set of separator characters. Runs between
 * separators become tokens, and empty runs are skipped. Each token gets a 1-based position,
 * counted over emitted tokens only.
 */
using PetitSearch.Analysis;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Search.PetitSearch.Analysis
{
    public class DefaultTokenizer
    {
        /// <summary>
        /// Sorted so that the first and last entries give the range check in IsSplitChar.
        /// </summary>
        public static readonly char[] SplitChars = new char[] { ' ', '(', ')', '[', ']', '{', '}', ',', '/', '\\', '|', ':', ';', '"', '*', '«', '»' }.OrderBy (c => c).ToArray();

        private static bool IsSplitChar (char val)
        {
            // Characters outside the smallest-to-largest separator range are rejected without
            // scanning the array.
            if (val < SplitChars[0] || val > SplitChars[SplitChars.Length-1])
                return false;

            foreach (char c in SplitChars)
            {
                if (c == val)
                    return true;
            }

            return false;
        }

        public static IList<AnalysisToken> Tokenize (string text)
        {
            if (string.IsNullOrEmpty (text))
                return new List<AnalysisToken>();

            List<AnalysisToken> result = new();

            int pos = 0;
            int localTokenStartPos = 0;
            int effectivePosition = 0;
            foreach (char c in text)
            {
                bool isSplitChar = IsSplitChar (c);
                if (isSplitChar || pos == text.Length - 1)
                {
                    // A split char ends the token before itself. The last character, when it is
                    // not a split char, is included. Example: "Hello, World" yields "hello" at
                    // position 1 and "world" at position 2, and the space after the comma gives an
                    // empty run.
                    int length = isSplitChar == true ? pos - localTokenStartPos : pos - localTokenStartPos + 1;
                    string substring = text.Substring (localTokenStartPos, length);
                    if (length > 0)
                    {
                        // The position is stored as a byte, so every token after the 254th gets
                        // 255.
                        result.Add (new AnalysisToken (substring.ToLowerInvariant(), (byte) Math.Min (effectivePosition + 1, 255), null, true));
                        ++effectivePosition;
                    }
                    localTokenStartPos = pos + 1;
                }

                ++pos;
            }

            return result;
        }
    }
}
