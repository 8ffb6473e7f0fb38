using System;

namespace Eldelin
{
    /// <summary>
    /// Edit-distance comparison of two strings: levenshtein_distance counts the single-character
    /// insertions, deletions and substitutions that turn one into the other; CompareUnicode gives
    /// the similarity as 0..100 (100 for equal strings), the distance taken against the longer one.
    /// </summary>
    public static class FuzzyStringCompare
    {
        public static int levenshtein_distance(string a, string b)
        {
            a ??= "";
            b ??= "";
            var prev = new int[b.Length + 1];
            var cur = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++)
                prev[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
                }
                var t = prev; prev = cur; cur = t;
            }
            return prev[b.Length];
        }

        /// <summary>
        /// Upper-cases s and drops its accents, so "Café" and "CAFE" read alike.
        /// </summary>
        public static string Normalize(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in (s ?? "").Normalize(System.Text.NormalizationForm.FormD))
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString().Normalize(System.Text.NormalizationForm.FormC);
        }

        public static int CompareUnicode(string a, string b)
        {
            a = (a ?? "").Normalize();
            b = (b ?? "").Normalize();
            int len = Math.Max(a.Length, b.Length);
            if (len == 0)
                return 100;
            return (int)((len - levenshtein_distance(a, b)) * 100L / len);
        }
    }
}
