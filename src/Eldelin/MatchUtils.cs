/*
 * Scores how alike two album or track titles are on FuzzyStringCompare's scale, and pulls disc
 * numbers and disc counts out of free text. Both title scorers take the higher of a whole-title
 * score and a score with everything from the first bracket onward cut off. The track scorer also
 * rewrites Roman numerals and part markers before comparing. Disc extraction combines a scan for a
 * "disc"/"disk" label with a search for "N/M"-style pairs, then drops values outside 1 to 20. The
 * class holds no state, so its methods can be called in any order.
 */
using System;

namespace Eldelin {

    /// <summary>
    /// Loose matching of album titles, track titles and disc numbers; every similarity score here
    /// comes from FuzzyStringCompare.CompareUnicode, and 100 is treated as an exact match.
    /// </summary>
    public sealed class MatchUtils {
        /// <summary>
        /// Takes the better of two scores, so titles that differ only in a bracketed suffix are not
        /// penalised. Null titles are not handled, because the bracket search dereferences them.
        /// </summary>
        public static int FuzzyAlbumTitleMatch(string title1, string title2) {
            string t1 = FuzzyStringCompare.Normalize(title1).Trim();
            string t2 = FuzzyStringCompare.Normalize(title2).Trim();
            int fuzzy_sim = FuzzyStringCompare.CompareUnicode(t1, t2);
            int cleaned_sim = _CompareWithoutParentheticals(title1, title2);

            if (cleaned_sim > fuzzy_sim) {
                return cleaned_sim;
            }

            return fuzzy_sim;
        }

        /// <summary>
        /// Compares titles after _NormalizeTrackTitle has rewritten Roman numerals through
        /// Utils.ReplaceRomanWithOrdinalNumerals and collapsed a part marker.
        /// </summary>
        public static int FuzzyTrackTitleMatch(string title1, string title2) {
            string norm_title1 = _NormalizeTrackTitle(title1);
            string norm_title2 = _NormalizeTrackTitle(title2);
            int similarity = FuzzyStringCompare.CompareUnicode(norm_title1, norm_title2);

            // An exact score is already the maximum, so the bracket-free comparison is skipped.
            if (similarity == 100) {
                return similarity;
            }

            // This fallback runs plain Normalize on the raw titles, without the Roman-numeral and
            // part-marker rewriting, and it wins only when its score is strictly higher.
            int parenthetical_similarity = _CompareWithoutParentheticals(title1, title2);
            if (parenthetical_similarity > similarity) {
                return parenthetical_similarity;
            }

            return similarity;
        }

        /// <summary>
        /// Cuts each title at its first '[', '(' or '{' only when at least three characters come
        /// before it (index above 2), so a title that is mostly or wholly bracketed is compared as
        /// is. Example: "Song (Live)" has '(' at index 5 and becomes "Song", while "AB(x)" has it
        /// at index 2 and stays whole.
        /// </summary>
        private static int _CompareWithoutParentheticals(string title1, string title2) {
            int end_paren_idx;
            string paren_less_title1 = title1;

            if ((end_paren_idx = title1.IndexOfAny(new char[] { '[', '(', '{' })) > 2) {
                paren_less_title1 = title1.Substring(0, end_paren_idx).TrimEnd();
            }

            string paren_less_title2 = title2;
            if ((end_paren_idx = title2.IndexOfAny(new char[] { '[', '(', '{' })) > 2) {
                paren_less_title2 = title2.Substring(0, end_paren_idx).TrimEnd();
            }

            string t1 = FuzzyStringCompare.Normalize(paren_less_title1).Trim();
            string t2 = FuzzyStringCompare.Normalize(paren_less_title2).Trim();

            return FuzzyStringCompare.CompareUnicode(t1, t2);

        }

        /// <summary>
        /// Applies the same Normalize and Trim as the album path, then the Roman-numeral rewrite,
        /// then looks only at the first "PT", which need not be a whole word.
        /// </summary>
        private static string _NormalizeTrackTitle(string title) {
            string norm_title = FuzzyStringCompare.Normalize(title).Trim();
            norm_title = Utils.ReplaceRomanWithOrdinalNumerals(norm_title, null);

            // turn "pt. 1" or "pt 1 " into "pt1"
            int pt_idx = norm_title.IndexOf("PT");
            if (pt_idx >= 0) {
                int new_pt_idx = pt_idx + 2;
                if (new_pt_idx < norm_title.Length && norm_title[new_pt_idx] == '.') {
                    ++new_pt_idx;
                }
                while (new_pt_idx < norm_title.Length && norm_title[new_pt_idx] == ' ') {
                    ++new_pt_idx;
                }

                // The splice keeps the text before "PT" and resumes at the digit, so "PT", one
                // optional dot and any spaces are all removed: "SONG PT. 2" becomes "SONG 2". When
                // no digit follows, the title is left as it was.
                if (new_pt_idx < norm_title.Length && char.IsDigit(norm_title[new_pt_idx])) {
                    norm_title = norm_title.Substring(0, pt_idx) + norm_title.Substring(new_pt_idx);
                }
            }

            return norm_title;
        }

        /// <summary>
        /// Returns the first run of digits that directly follows "disc " or "disk " in any letter
        /// case, scanning left to right. Example: "Best Of (Disc 2)" yields 2. When false is
        /// returned, number is 0, either from the initial assignment or from the failed
        /// int.TryParse.
        /// </summary>
        private static bool _TryGetDiscNumber(string str, out int number) {
            number = 0;

            int n = str.Length;

            int pos = 0;
            bool in_number = false;
            int start_number = 0;
            while (pos < n) {
                int c = str[pos];

                if (in_number) {
                    if (c is >= '0' and <= '9') {
                        ++pos;
                    }
                    else if (start_number != pos) {
                        if (int.TryParse(str.Substring(start_number, pos - start_number), out number)) {
                            return true;
                        }

                        // A run that fails to parse, such as one too large for int, is abandoned.
                        // pos stays on the character that ended it, so that character is checked
                        // as the start of a new label.
                        in_number = false;
                    }
                    else {
                        // A label with no digit right after it is dropped without advancing, so
                        // the same character is examined again as a possible label start.
                        in_number = false;
                    }
                }
                else if (pos + 5 < n) {
                    // Match 'disc' at current position
                    int c2 = str[pos + 1];
                    int c3 = str[pos + 2];
                    int c4 = str[pos + 3];
                    int c5 = str[pos + 4];
                    if ((c is 'd' or 'D') && (c2 is 'i' or 'I') && (c3 is 's' or 'S') && (c4 is 'c' or 'C' or 'k' or 'K') && c5 is ' ') {
                        // Skips the five-character label. Because of the pos + 5 < n guard, at
                        // least one character must follow it, so a label at the very end is not
                        // matched.
                        pos += 5;
                        in_number = true;
                        start_number = pos;
                    }
                    else {
                        ++pos;
                    }
                }
                else {
                    ++pos;
                }
            }

            // Handles a digit run that reaches the end of the string, e.g. "Disc 12" yields 12.
            if (in_number && start_number != pos
                && int.TryParse(str.Substring(start_number, pos - start_number), out number)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks neighbouring pieces split on '/' or '|' from the rightmost pair leftwards. The
        /// leading digits of the right piece give the count, and the trailing digits of the left
        /// piece give the number, so "CD 2/3" yields 2 of 3.
        /// </summary>
        private static bool _TryGetDiscNumbers(string str, out int? media_number, out int? media_count) {
            media_number = null;
            media_count = null;

            string[] tokens = str.Split(new char[] { '/', '|' });
            for (int i = tokens.Length - 1; i >= 1; --i) {
                string token;
                int n;
                int pos;
                int? number = null;
                int? count = null;

                token = tokens[i].Trim();
                n = token.Length;
                for (pos = 0; pos < n; ++pos) {
                    if (token[pos] is < '0' or > '9') {
                        break;
                    }
                }

                if (pos > 0) {
                    if (int.TryParse(token.Substring(0, pos), out int parsed_media_count)) {
                        count = parsed_media_count;
                    }
                }
                else {
                    count = null;
                }

                token = tokens[i - 1].Trim();
                n = token.Length;
                for (pos = token.Length - 1; pos >= 0; --pos) {
                    if (token[pos] is < '0' or > '9') {
                        break;
                    }
                }

                if (pos < n - 1) {
                    if (int.TryParse(token.Substring(pos + 1, n - pos - 1), out int parsed_media_number)) {
                        number = parsed_media_number;
                    }
                }
                else {
                    number = null;
                }

                // The rightmost pair is kept even when only one side was found, and a later pair
                // replaces it only when it has both sides. Example: for "1/2 | Other", the pair
                // ending in "Other" first yields number 2 with no count. The pair "1/2" then
                // replaces it, and the method returns 1 and 2.
                if ((!media_number.HasValue && !media_count.HasValue)
                    || (number.HasValue && count.HasValue)) {
                    media_number = number;
                    media_count = count;
                }

                if (media_number.HasValue && media_count.HasValue) {
                    return true;
                }
            }

            // True when only one side was found, so the number or the count may still be null.
            return media_number.HasValue || media_count.HasValue;
        }

        /// <summary>
        /// Takes the number from a "disc N" label if present and falls back to the pair's number,
        /// while the count always comes from the pair. Values outside 1 to 20 become null.
        /// Comparisons with a null operand are false, so the checks below leave nulls untouched.
        /// </summary>
        public static bool FuzzyDiscNumberMatch(string title, out int? disc_number, out int? total_discs) {
            disc_number = null;
            total_discs = null;

            if (_TryGetDiscNumber(title, out int parsed_disc_number)) {
                disc_number = parsed_disc_number;
            }

            if (_TryGetDiscNumbers(title, out int? media_number, out int? media_count)) {
                if (disc_number == null) {
                    disc_number = media_number;
                }

                total_discs = media_count;
            }

            if (disc_number > 20 || disc_number <= 0) {
                disc_number = null;
            }

            if (total_discs > 20 || total_discs <= 0) {
                total_discs = null;
            }

            // Only the count is dropped. Example: "Disc 3 - 1/2" gives disc 3 from the label and
            // count 2 from the pair, so it ends as disc 3 with no total.
            if (disc_number > total_discs) {
                total_discs = null;
            }

            return disc_number.HasValue;
        }

        /// <summary>
        /// Cuts the input at its first '(', '[' or '{' only when the last non-whitespace character
        /// closes that same kind of bracket; otherwise the input comes back unchanged. "Song
        /// (Live)" gives "Song", while "Song (Live) [2]" is unchanged because it ends in ']'.
        /// Everything from the first bracket onward goes, so "A (b) c (d)" gives "A".
        /// </summary>
        public static string StripLastParenthetical(string input) {
            int start, end;
            char end_char;

            if ((start = input.IndexOfAny(new char[] { '(', '[', '{' })) == -1) {
                return input;
            }

            switch (input[start]) {
                case '(':
                    end_char = ')';
                    break;
                case '[':
                    end_char = ']';
                    break;
                case '{':
                    end_char = '}';
                    break;
                default:
                    throw new InvalidOperationException("programmer error");
            }

            var len = input.Length;
            end = -1;
            // The loop bound stops the backward scan before it reaches the opening bracket.
            for (int i = len - 1; i > start; --i) {
                char c = input[i];
                if (c == end_char) {
                    end = i;
                    break;
                }
                if (!char.IsWhiteSpace(c)) {
                    break;
                }
            }

            if (end == -1) {
                return input;
            }

            // An opening bracket at index 0 yields an empty string.
            return input.Substring(0, start).TrimEnd();
        }
    }
}
