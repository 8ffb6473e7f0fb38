using System.Text.RegularExpressions;

namespace Eldelin
{
    /// <summary>
    /// Detects album titles that are only a disc number, such as a bare
    /// "1", "CD2", "Disc 1 of 2" or "2/2".
    /// </summary>
    public static class DiscTitleHelper
    {
        // Matches a title that is wholly a disc number: an optional
        // "cd"/"disc"/"disk" prefix (any case) followed by optional space,
        // '.', '_' or '-', a number of up to three digits, and an optional
        // "of n" or "/n" total, with optional surrounding whitespace.
        static readonly Regex _DiscNumberOnly = new Regex(
            @"^\s*(?:(?:cd|disc|disk)[\s._-]*)?\d{1,3}(?:\s*(?:of|/)\s*\d{1,3})?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Null titles return false instead of throwing; matching needs the whole title, so "CD2
        /// Live" is rejected.
        /// </summary>
        public static bool IsDiscNumberOnly(string title)
        {
            return title != null && _DiscNumberOnly.IsMatch(title);
        }
    }
}
