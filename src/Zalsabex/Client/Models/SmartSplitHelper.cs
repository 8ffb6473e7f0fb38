/*
 * Breaks a short display name into two lines by inserting a newline at one chosen point, trying a
 * fixed sequence of separators and, failing those, the space nearest the middle. The first rule
 * whose separator is found decides the result: if vidx rejects that split, the name comes back
 * whole and later rules are not tried. Names longer than 50 or shorter than 6 characters are
 * returned unchanged.
 */
using System;

namespace Zalsabex.Client.Models
{
    internal static class SmartSplitHelper
    {
        public static string Split(string name, SmartSplitFlavor flavor)
        {
            #region SplitInner
            // Every result below passes through Finish, which returns its argument unchanged.
            Func<string, string> Finish = (x) => x;
            // Splits at idx and joins the trimmed halves with a newline, but a half shorter than 2
            // characters cancels the split. For midpoint splits, a half more than three times the
            // other's length also cancels it: halves of 13 and 4 characters give 13 > 12, so the
            // name is returned as is.
            string vidx(int idx, bool ismidpoint = false)
            {
                var part1 = name.Substring(0, idx).Trim();
                var part2 = name.Substring(idx).Trim();
                if (part1.Length < 2 || part2.Length < 2)
                {
                    return name;
                }
                if (ismidpoint)
                {
                    if (part1.Length > part2.Length * 3)
                    {
                        return name;
                    }
                    if (part2.Length > part1.Length * 3)
                    {
                        return name;
                    }
                }
                return part1 + "\n" + part2;
            }
            #endregion
            if (name.Length > 50)
            {
                return name;
            }
            if (name.Length < 6)
            {
                return name;
            }
            // This comparison is ordinal, so only a capitalised leading "The " matches. For
            // example, "The Beatles" splits at 3 into "The" and "Beatles". The later searches
            // ignore case under the current culture.
            if (name.StartsWith("The ", StringComparison.Ordinal))
            {
                return Finish(vidx(idx: 3));
            }
            // The offset added to idx decides which line the separator lands on: +3 keeps "and" on
            // the first line. "of The" splits before "of", so "Tales of The Sea" gives "Tales" and
            // "of The Sea".
            var idx = name.IndexOf("and The", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 3));
            }
            idx = name.IndexOf("of The", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx));
            }

            idx = name.IndexOf("& The", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 1));
            }
            // A bracket at the very start leaves an empty first half, so vidx returns the name
            // unsplit.
            idx = name.IndexOf("(", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx));
            }
            idx = name.IndexOf("[", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx));
            }
            idx = name.IndexOf(" - ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 3));
            }
            idx = name.IndexOf(" and ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx));
            }
            idx = name.IndexOf(" & ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 2));
            }
            idx = name.IndexOf(", ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 1));
            }
            idx = name.IndexOf(" / ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 2));
            }
            idx = name.IndexOf(": ", StringComparison.CurrentCultureIgnoreCase);
            if (idx != -1)
            {
                return Finish(vidx(idx: idx + 1));
            }
            // Scans outward from start = Length/2 - 1. Each round checks two positions going back
            // and one going forward, so for a 20-character name the order is 9, 8, 9, 7, 6, 10, 5,
            // 4, 11 and so on. The first space found is used; with none, the name is returned
            // whole.
            var start = name.Length / 2 - 1;
            for (var i = 0; i < start; ++i)
            {
                var idx_backward = start - i * 2;
                if (idx_backward >= 0 && name[idx_backward] == ' ')
                {
                    return Finish(vidx(idx: idx_backward, ismidpoint: true));
                }
                idx_backward--;
                if (idx_backward >= 0 && name[idx_backward] == ' ')
                {
                    return Finish(vidx(idx: idx_backward, ismidpoint: true));
                }
                var idx_forward = start + i;
                if (idx_forward < name.Length && name[idx_forward] == ' ')
                {
                    return Finish(vidx(idx: idx_forward, ismidpoint: true));
                }
            }
            return Finish(name);
        }
    }
}
