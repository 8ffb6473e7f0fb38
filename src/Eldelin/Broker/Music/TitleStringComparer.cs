/*
 * Orders titles so that runs of digits compare by numeric value instead of character by character,
 * putting "Track 2" before "Track 10". Compare lowercases each character with char.ToLower and
 * compares char codes, while LanguageCompare uses the given culture's case-insensitive comparison
 * for non-digit characters. Both read digit runs through _ConsumeNumber, and in both a title that
 * runs out first sorts first.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public class TitleStringComparer:IComparer<string>
    {
        public static readonly TitleStringComparer Instance = new TitleStringComparer();

        /// <summary>
        /// Reads the digit run starting at i, moves i past it and returns its value, so "007" gives
        /// 7.
        /// </summary>
        static int _ConsumeNumber(string x, ref int i)
        {
            int v = 0;
            while (i < x.Length && char.IsDigit(x[i]))
            {
                int dv = (int)(x[i] - '0');
                v = v * 10 + dv;
                i++;
            }
            return v;
        }

        /// <summary>
        /// The spans are copied to strings and compared with the string overload.
        /// </summary>
        public int Compare(ReadOnlySpan<char> x, ReadOnlySpan<char> y)
        {
            return Compare(x.ToString(), y.ToString());
        }

        public int Compare(string x, string y)
        {
            int xi = 0;
            int yi = 0;
            while (true)
            {
                if (xi == x.Length)
                {
                    if (yi == y.Length)
                        return 0;
                    return -1;
                }
                if (yi == y.Length)
                {
                    if (xi == x.Length)
                        return 0;
                    return 1;
                }
                char xc = char.ToLower(x[xi]);
                char yc = char.ToLower(y[yi]);
                bool xd = char.IsDigit(xc);
                bool yd = char.IsDigit(yc);
                // Example: for "Track 2" and "Track 10" both reach digits at the same point, 2 and
                // 10 are read whole, and the result is 2 - 10 = -8; equal values such as 07 and 7
                // move on past both runs.
                if (xd && yd)
                {
                    var xv = _ConsumeNumber(x, ref xi);
                    var yv = _ConsumeNumber(y, ref yi);
                    if (xv == yv)
                        continue;
                    return xv - yv;
                }
                if (xc == yc)
                {
                    xi++;
                    yi++;
                    continue;
                }
                // The sign comes from the difference of the lowercased char codes.
                return xc - yc;
            }
        }

        /// <summary>
        /// Compare with digit runs by value, as Compare does; other characters are compared
        /// case-insensitively in the given culture.
        /// </summary>
        public int LanguageCompare(string x, string y, System.Globalization.CultureInfo culture)
        {
            int xi = 0;
            int yi = 0;
            while (true)
            {
                if (xi == x.Length)
                    return yi == y.Length ? 0 : -1;
                if (yi == y.Length)
                    return 1;
                if (char.IsDigit(x[xi]) && char.IsDigit(y[yi]))
                {
                    var xv = _ConsumeNumber(x, ref xi);
                    var yv = _ConsumeNumber(y, ref yi);
                    if (xv != yv)
                        return xv - yv;
                    continue;
                }
                // Compares one character from each side, ignoring case, under the culture's rules.
                int c = culture.CompareInfo.Compare(x, xi, 1, y, yi, 1, System.Globalization.CompareOptions.IgnoreCase);
                if (c != 0)
                    return c;
                xi++;
                yi++;
            }
        }
    }
}
