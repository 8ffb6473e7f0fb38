/*
 * Supplies string operations to the runtime: printing, joining, formatting, trimming, slicing,
 * searching, case changes, comparison, splitting and conversions. Many methods return a null input
 * unchanged, and results derived from a source string are passed through LanguageTag.Propagate
 * with that source, so whatever LanguageTag attaches follows into the new string. Comparison comes
 * in two forms: culture-aware CompareTo, and SmartComparer, a natural-order comparer that reads
 * runs of digits as numbers so "a2" sorts before "a10".
 */
using Zendazo.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Zendazo.Lib
{
    public class StringLibrary
    {
        public void constmethod_print(params string[] s)
        {
            // Arguments are joined with single spaces and passed as the argument of a "{0}"
            // format, so braces inside them are not read as format items.
            Base.Log.WriteInfo("{0}", string.Join(" ", s));
        }

        public string constmethod_repeated(string s, int count)
        {
            var mystring = new StringBuilder();

            // A zero or negative count appends nothing and gives an empty string; a count of 3
            // appends s three times.
            while (count-- > 0)
            {
                mystring.Append(s);
            }

            return LanguageTag.Propagate(s, mystring.ToString());
        }

        public string constmethod_join_nonnull(string[] s, string sep)
        {
            if (s == null)
                return "";

            if (sep == null)
                sep = "";

            // Null elements are dropped before joining, so ["a", null, "b"] with "," gives "a,b";
            // the array itself is the tag source.
            return LanguageTag.Propagate(s, string.Join(sep, s.Where(x => x != null)));
        }

        public string constmethod_join(string[] s, string sep)
        {
            if (s == null)
                return "";

            if (sep == null)
                sep = "";

            // string.Join writes null elements as empty text, so ["a", null, "b"] with "," gives
            // "a,,b".
            return LanguageTag.Propagate(s, string.Join(sep, s));
        }

        public string constmethod_format(string fmt, params object[] formatargs)
        {
            // Each element of formatargs is replaced in place with its Helpers.ToString text, so
            // an array passed directly by the caller is changed.
            for (int i = 0; i < formatargs.Length; i++)
                formatargs[i] = Helpers.ToString(formatargs[i]);

            return LanguageTag.Propagate(fmt, string.Format(fmt, formatargs));
        }

        public string constmethod_format_cs(string fmt, params object[] formatargs)
        {
            // Unlike constmethod_format, the arguments reach string.Format as they are, so their
            // own formatting applies.
            return LanguageTag.Propagate(fmt, string.Format(fmt, formatargs));
        }

        public string constmethod_tostring_cs(string fmt, object o)
        {
            // fmt becomes the format part of one composite item: "F2" with 3.14159 builds "{0:F2}"
            // and gives "3.14" under the current culture.
            return LanguageTag.Propagate(fmt, string.Format("{0:" + fmt + "}", o));
        }

        public string constmethod_to_string(object obj)
        {
            // A string is returned as it is; any other object uses its ToString.
            return obj as string ?? obj.ToString();
        }

        public string constmethod_to_string_nullable(object obj)
        {
            // Null gives the literal text "null" rather than reaching constmethod_to_string.
            if (obj == null)
                return "null";
            else
                return this.constmethod_to_string(obj);
        }

        public string constmethod_chop(string s)
        {
            if (s == null)
                return s;

            // Empty and one-character strings both give "" with no tag propagation; "abc" gives
            // "ab".
            if (s.Length <= 1)
                return "";

            return LanguageTag.Propagate(s, s.Substring(0, s.Length - 1));
        }

        public string constmethod_trim(string s)
        {
            if (s == null)
                return s;

            return LanguageTag.Propagate(s, s.Trim());
        }

        public string constmethod_trim_char(string s, string cha)
        {
            if (s == null)
                return s;

            // cha must be exactly one character, otherwise s comes back unchanged; ("xxaxx", "x")
            // gives "a".
            if (cha.Length == 0 || cha.Length > 1)
                return s;

            return LanguageTag.Propagate(s, s.Trim(cha[0]));
        }

        public string constmethod_totitle(string s)
        {
            if (s == null)
                return s;

            // Uses the current culture's title casing, so "hello world" gives "Hello World"; words
            // already all uppercase are left as they are.
            return LanguageTag.Propagate(s, CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s));
        }

        public string constmethod_toupper(string s)
        {
            if (s == null)
                return s;

            // ToUpper and ToLower here follow the current culture.
            return LanguageTag.Propagate(s, s.ToUpper());
        }

        public string constmethod_tolower(string s)
        {
            if (s == null)
                return s;

            return LanguageTag.Propagate(s, s.ToLower());
        }

        public string constmethod_get(string s, int index)
        {
            if (s == null)
                return s;

            // The single character at index comes back as a string; an index outside the string
            // throws IndexOutOfRangeException.
            return LanguageTag.Propagate(s, s[index].ToString());
        }

        public bool constmethod_is_null_or_empty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public bool constmethod_is_null_or_white_space(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        public string constmethod_capitalize(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
               
            // Only the first character is uppercased and the rest is kept, so "hello" gives
            // "Hello".
            return LanguageTag.Propagate(s, 
                s[0].ToString().ToUpper() + String.Join("", s.Substring(1)));
        }

        public string method_remove(string s, int pos, int howmany)
        {
            if (s == null)
                return s;

            // Remove throws ArgumentOutOfRangeException when pos plus howmany runs past the end.
            return LanguageTag.Propagate(s, s.Remove(pos, howmany));
        }

        public string constmethod_section(string s, int pos, int length)
        {
            if (s == null)
                return s;

            // Takes length characters from pos, so ("abcdef", 2, 3) gives "cde".
            return LanguageTag.Propagate(s, s.Substring(pos, length));
        }

        public int constmethod_index_of(string haystack, string needle)
        {
            if (haystack == null)
                return -1;

            // Ordinal search; gives -1 both when needle is absent and when haystack is null.
            return haystack.IndexOf(needle, StringComparison.Ordinal);
        }

        public int constmethod_length(string s)
        {
            if (s == null)
                return 0;

            return s.Length;
        }

        public string constmethod_replace(string s, string from, string to)
        {
            if (s == null)
                return s;

            return LanguageTag.Propagate(s, s.Replace(from, to));
        }

        public int constmethod_compare(string a, string b)
        {
            // Null sorts before any string; two non-null strings use culture-aware CompareTo.
            if (a == null && b == null)
                return 0;

            if (a == null)
                return -1;

            if (b == null)
                return 1;

            return a.CompareTo(b);
        }

        public int constmethod_compare_smart(string a, string b)
        {
            // Nulls are settled here so a null sorts first, whereas SmartComparer.Compare on its
            // own places a null last.
            if (a == null && b == null)
                return 0;
            
            if (a == null)
                return -1;
            
            if (b == null)
                return 1;

            return Lib.SmartComparer.Compare(a, b);
        }

        public bool constmethod_starts_with(string s, string pattern)
        {
            if (s == null)
                return false;

            // Ordinal prefix test; a null s gives false.
            return s.StartsWith(pattern, StringComparison.Ordinal);
        }

        public bool constmethod_ends_with(string s, string pattern)
        {
            if (s == null)
                return false;

            return s.EndsWith(pattern, StringComparison.Ordinal);
        }

        public int constmethod_simplehash(string s)
        {
            //incorrect hash, just add the characters together
            if (s == null)
                return 0;

            // Sum of lowercased character codes: "Ab" gives 97 + 98 = 195, and so does "ba".
            int sum = 0;

            foreach (var c in s)
                sum += char.ToLowerInvariant(c);

            return sum;
        }

        public int constmethod_to_int(int d)
        {
            return d;
        }

        public string constmethod_skip(string str, int len)
        {
            if (str == null)
                return str;

            // A len equal to the length also gives ""; ("hello", 2) gives "llo".
            if (len > str.Length)
                return "";

            return LanguageTag.Propagate(str, str.Substring(len));
        }

        public string constmethod_left(string str, int len)
        {
            if (str == null)
                return str;

            // len is capped at the length, so ("hello", 3) gives "hel" and ("hi", 5) gives "hi".
            if (len > str.Length)
                len = str.Length;

            return LanguageTag.Propagate(str, str.Substring(0, len));
        }

        public string constmethod_right(string str, int len)
        {
            if (str == null)
                return str;

            if (len > str.Length)
                len = str.Length;

            // Takes the last len characters: ("hello", 3) gives "llo".
            return LanguageTag.Propagate(str, str.Substring(str.Length - len));
        }

        public IList<string> constmethod_split(string str, string delim)
        {
            if (str == null)
                return new List<string>();

            // A null delim splits on space and tab; every character of delim is its own separator,
            // so "a,b;c" with ",;" gives a, b, c, keeping empty pieces.
            if (delim == null)
                delim = " \t";

            var f = str.Split(delim.ToCharArray());

            if (f == null)
                return new List<string>();

            // Each piece is tagged only when str carries a tag; otherwise the pieces are copied
            // into a plain list.
            if (LanguageTag.Get(str) != null)
            {
                return f.Select(x => LanguageTag.Propagate(str, x)).ToList();
            }
            else
            {
                return new List<string>(f);
            }
        }

        public int constmethod_randint(string str, int min, int max)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            // The lowercased first character's code modulo the range, added to min: ("b", 10, 20)
            // gives 10 + 98 % 10 = 18.
            return min + (((int)str.ToLowerInvariant()[0]) % (max - min));
        }

        public string constmethod_debug(string str)
        {
            var mystring = new StringBuilder();

            mystring.Append('{');

            for (int i = 0; i < str.Length; i++)
            {
                if (i > 0)
                    mystring.Append(", ");

                // Writes each UTF-16 code unit as a number, so "Hi" gives "{72, 105}".
                mystring.Append((int)str[i]);
            }

            mystring.Append('}');

            return mystring.ToString();
        }

        public ZendazoTuple constmethod_to_brootuple(string str)
        {
            // Splits on commas and parses each piece with Convert.ToInt64: "1,2,3" gives a
            // three-element tuple; non-numeric text throws FormatException.
            return new ZendazoTuple(str.Split(',').Select(x => Value.Make(Convert.ToInt64(x))).ToArray());
        }
    }

    /// <summary>
    /// Natural-order string comparer: digit runs compare by numeric value and other characters by
    /// code.
    /// </summary>
    public class SmartComparer : IComparer<string>
    {
        private static bool _IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Reads the digits starting at i into a base-10 value and reports how many were read in
        /// len; "a123b" at i = 1 gives 123 with len 3.
        /// </summary>
        private static double _ConsumeNumber(string x, int i, out int len)
        {
            double value = 0;
            len = 0;
            while (i < x.Length && _IsDigit(x[i]))
            {
                value = value * 10 + (x[i] - '0');
                len++;
                i++;
            }
            return value;
        }

        int IComparer<string>.Compare(string x, string y)
        {
            return Compare(x, y);
        }

        /// <summary>
        /// Static so StringLibrary can call it without an instance; the interface member forwards
        /// here.
        /// </summary>
        public static int Compare(string x, string y)
        {
            if (x == y)
                return 0;

            // Under this comparer a null sorts after any non-null string.
            if (x == null && y != null)
                return 1;

            if (x != null && y == null)
                return -1;

            // Each index is bounded by its own string's length, even after they drift apart on
            // numbers of unequal width.
            int i = 0, j = 0;

            for (; i < x.Length && j < y.Length; i++, j++)
            {
                bool numX = _IsDigit(x[i]), numY = _IsDigit(y[j]);

                // A digit sorts before a non-digit at the same position, so "1a" against "a1"
                // gives -1.
                if (numX && !numY)
                    return -1;
                else if (numY && !numX)
                    return 1;
                else if (!numX && !numY)
                {
                    if (x[i] != y[j])
                    {
                        // Only the sign matters: 'a' against 'b' gives a negative difference of
                        // their codes.
                        return x[i] - y[j];
                    }
                }
                else
                {
                    // if we got here then they're both digits. i need now to consume them both...

                    int clen, dlen;
                    double cnumber = _ConsumeNumber(x, i, out clen);
                    double dnumber = _ConsumeNumber(y, j, out dlen);

                    if (cnumber == dnumber)
                    {
                        // Subtracting one leaves room for the loop's own increment: "a01b" against
                        // "a1c" reads 1 and 1, moves i to 2 and j to 1, and the loop then compares
                        // 'b' with 'c'.
                        i += clen - 1;
                        j += dlen - 1;
                    }
                    else
                    {
                        // Unequal values decide at once: "a2" against "a10" reads 2 and 10 and
                        // gives -1.
                        var sum = cnumber - dnumber;
                        if (sum < 0)
                            return -1;
                        else if (sum > 0)
                            return 1;
                        else
                            throw new InvalidOperationException(string.Format("compare[1] '{0}' '{1}'", x, y));
                    }
                }
            }

            // When the shared part ties, the string with characters left sorts after.
            if (i < x.Length)
                return 1;

            // For example, "a1" against "a1b" ties on the shared part and gives -1.
            if (j < y.Length)
                return -1;

            // Equal numbers written with more digits make the longer string sort after.
            return x.Length != y.Length ? x.Length - y.Length : string.CompareOrdinal(x, y);
        }
    }
}
