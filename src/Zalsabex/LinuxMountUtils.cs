/*
 * Maps each mount point in mount-table text to its full line, decoding octal escapes in the second
 * space-separated field through Unescape; the two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex {
    internal static class LinuxMountUtils {
        /// <summary>
        /// Splits /proc/mounts output into a dictionary of paths to mount lines.
        /// </summary>
        internal static Dictionary<string, string> SplitMounts(string mounts) {
            var dict = new Dictionary<string, string>();
            foreach (var line in mounts.Split('\n')) {
                var parts = line.Split(' ');
                // Lines with fewer than two fields are skipped, such as the empty line after a
                // trailing newline; a repeated mount point keeps the last line seen.
                if (parts.Length >= 2) {
                    var mountPoint = parts[1];
                    dict[Unescape(mountPoint)] = line;
                }
            }
            return dict;
        }

        /// <summary>
        /// Unescapes octal escape sequences like \040 used in /proc/mounts.
        /// </summary>
        internal static string Unescape(string str) {
            int i = 0;
            var sb = new StringBuilder();
            while (i < str.Length) {
                char c = str[i];
                // A backslash needs three more characters after it: \040 becomes code 32, a space,
                // and advances four positions, otherwise the backslash is copied unchanged.
                if (c == '\\' && str.Length >= i + 4) {
                    string octal = str.Substring(i + 1, 3);
                    if (Regex.IsMatch(octal, @"^[0-7]{3}$")) {
                        int charCode = System.Convert.ToInt32(octal, 8);
                        sb.Append(System.Convert.ToChar(charCode));
                        i += 4;
                    } else {
                        sb.Append(c);
                        i++;
                    }
                } else {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }
    }
}
