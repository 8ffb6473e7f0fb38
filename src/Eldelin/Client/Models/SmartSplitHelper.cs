using System;

namespace Eldelin.Client.Models
{
    static class SmartSplitHelper
    {
        /// <summary>
        /// Take a string that presumably represents an entity name, maybe the name of an artist or
        /// a collection, and so on, and attempt to split it in an aesthetically pleasing way that
        /// displays well in a GUI.
        /// 
        /// For example: Foundation: A Ludum Dare Compilation and Two Hours Traffic
        /// 
        /// </summary>
        public static string Split(string name, SmartSplitFlavor flavor)
        {
            /*
             * A few considerations:
             * 
             * - Always split at whitespace, don't break a word in half if the caller is feeling
             *   obtuse; return the unsplit string
             * - Don't split by a word so big that it dwarfs the first half. For example, don't
             *   split "Foundation: A Ludum Dare Compilation"
             * - Don't return really long strings that fall through the heuristic. There's just no
             *   reason. The caller will Ellipsis anyway.
             * 
             */


            string finish(string s) => s; //death to ellipsis

            // Each rule below is tried in order and the first match decides the split, so earlier
            // patterns take precedence.
            int i;

            // Names over 50 characters or under 6 are returned unsplit.
            if (name.Length > 50)
                return name;

            if (name.Length < 6)
                return name;

            // Case-sensitive, unlike the later searches; "The Band" splits after "The".
            if (name.StartsWith("The ", StringComparison.Ordinal))
                return finish(SplitAt(name, 3));

            i = name.IndexOf("and The", StringComparison.CurrentCultureIgnoreCase);

            // i + 3 keeps "and" on the first line and starts the second at "The".
            if (i != -1)
                return finish(SplitAt(name, i + 3));

            i = name.IndexOf("of The", StringComparison.CurrentCultureIgnoreCase);
            
            if (i != -1)
                return finish(SplitAt(name, i));

            i = name.IndexOf("& The", StringComparison.CurrentCultureIgnoreCase);

            // i + 1 keeps "&" on the first line.
            if (i != -1)
                return finish(SplitAt(name, i + 1));

            i = name.IndexOf("(", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i));
            
            i = name.IndexOf("[", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i));

            i = name.IndexOf(" - ", StringComparison.CurrentCultureIgnoreCase);
            // i + 3 moves the whole " - " off both lines once SplitAt trims.
            if (i != -1)
                return finish(SplitAt(name, i + 3));

            i = name.IndexOf(" and ", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i));

            i = name.IndexOf(" & ", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i + 2));

            i = name.IndexOf(", ", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i + 1));

            i = name.IndexOf(" / ", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i + 2));

            i = name.IndexOf(": ", StringComparison.CurrentCultureIgnoreCase);
            if (i != -1)
                return finish(SplitAt(name, i + 1));

            // Searches outward from the middle for a space; with a 20-character name mid is 9 and
            // it checks 9, 8 and 9 first, then 7, 6 and 10.
            for (int mid = (name.Length / 2) - 1, d = 0; d < mid; d++)
            {
                var left = mid - (d * 2);

                if (left >= 0 && name[left] == ' ')
                    return finish(SplitAt(name, left, true));

                if (left - 1 >= 0 && name[left - 1] == ' ')
                    return finish(SplitAt(name, left - 1, true));

                if (mid + d < name.Length && name[mid + d] == ' ')
                    return finish(SplitAt(name, mid + d, true));
            }

            return finish(name);
        }

        /// <summary>
        /// Returns the name unsplit if either half is shorter than 2 characters after trimming.
        /// </summary>
        static string SplitAt(string name, int idx, bool ismidpoint = false)
        {
            var s = name.Substring(0, idx).Trim();
            var v = name.Substring(idx).Trim();

            // suppress pathological cases

            if (s.Length < 2 || v.Length < 2)
                return name;

            // Midpoint splits are also rejected when one half is more than three times the other,
            // for example 2 against 7 characters.
            if (ismidpoint)
            {
                if (s.Length > (v.Length * 3))
                    return name;

                if (v.Length > (s.Length * 3))
                    return name;
            }

            return s + "\n" + v;
        }
    }
}
