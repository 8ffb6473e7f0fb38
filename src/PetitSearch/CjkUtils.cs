namespace PetitSearch
{
    internal static class CjkUtils
    {
        /// <summary>
        /// Goes by runes, so surrogate pairs are checked as full code points and the supplementary
        /// ranges can match.
        /// </summary>
        internal static bool HasCjkChars(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var enumerator = text.EnumerateRunes();

            while (enumerator.MoveNext())
            {
                if (IsCjkChar(enumerator.Current.Value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One UTF-16 unit cannot reach the ranges above 0xFFFF; a lone surrogate never matches.
        /// </summary>
        internal static bool IsCjkChar(char c)
        {
            return IsCjkChar((int)c);
        }

        internal static bool IsCjkChar(int codepoint)
        {
            // CJK Unified Ideographs
            if (codepoint is >= 0x4E00 and <= 0x9FFF) return true;

            // CJK Extension A
            if (codepoint is >= 0x3400 and <= 0x4DBF) return true;

            // CJK Extension B
            if (codepoint is >= 0x20000 and <= 0x2A6DF) return true;

            // CJK Extension C
            if (codepoint is >= 0x2A700 and <= 0x2B73F) return true;

            // CJK Extension D
            if (codepoint is >= 0x2B740 and <= 0x2B81F) return true;

            // CJK Extension E
            if (codepoint is >= 0x2B820 and <= 0x2CEAF) return true;

            // CJK Compatibility Ideographs
            if (codepoint is >= 0xF900 and <= 0xFAFF) return true;

            // CJK Compatibility Ideographs Supplement
            if (codepoint is >= 0x2F800 and <= 0x2FA1F) return true;

            // Hiragana
            if (codepoint is >= 0x3040 and <= 0x309F) return true;

            // Katakana
            if (codepoint is >= 0x30A0 and <= 0x30FF) return true;

            // Katakana Phonetic Extensions
            if (codepoint is >= 0x31F0 and <= 0x31FF) return true;

            // Hangul Jamo
            if (codepoint is >= 0x1100 and <= 0x11FF) return true;

            // Hangul Compatibility Jamo
            if (codepoint is >= 0x3130 and <= 0x318F) return true;

            // Hangul Syllables
            if (codepoint is >= 0xAC00 and <= 0xD7AF) return true;

            // Hangul Jamo Extended-A
            if (codepoint is >= 0xA960 and <= 0xA97F) return true;

            // Hangul Jamo Extended-B
            if (codepoint is >= 0xD7B0 and <= 0xD7FF) return true;

            // Halfwidth and Fullwidth Forms
            if (codepoint is >= 0xFF00 and <= 0xFFEF) return true;

            // Other scripts, including CJK punctuation and the Bopomofo blocks, fall through to
            // false.
            return false;
        }
    }
}
