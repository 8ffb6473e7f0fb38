using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Addresses written into the connectivity diagnostics are replaced by a numbered token. The
    /// map remembers which address got which number, so one address keeps its token across every
    /// message the module writes.
    /// </summary>
    public static class IPObfuscation
    {
        static readonly Regex IPPattern = new Regex(
            @"\b(?:\d{1,3}\.){3}\d{1,3}\b|(?<![\w:])(?:[0-9A-Fa-f]{0,4}:){2,7}[0-9A-Fa-f]{0,4}(?![\w:])",
            RegexOptions.Compiled);

        public static string ToObfuscatedString(this IPAddress ip, List<(int, string)> map)
        {
            return ip?.ToString().ToObfuscatedIPString(map);
        }

        public static string ToObfuscatedIPString(this string ip, List<(int, string)> map)
        {
            if (ip == null)
                return null;

            lock (map)
            {
                var known = map.FirstOrDefault(x => x.Item2 == ip);
                if (known.Item2 == null)
                {
                    known = (map.Count, ip);
                    map.Add(known);
                }
                return "[ip" + known.Item1 + "]";
            }
        }

        public static string FindAndObfuscateIPStrings(this string text, List<(int, string)> map)
        {
            if (text == null)
                return null;

            return IPPattern.Replace(text, m => IPAddress.TryParse(m.Value, out _) ? m.Value.ToObfuscatedIPString(map) : m.Value);
        }
    }
}
