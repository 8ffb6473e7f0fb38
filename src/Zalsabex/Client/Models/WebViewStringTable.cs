/*
 * Maps English strings to translations for a web view, keyed by the trimmed English text and a
 * variation number. The script-facing add methods store entries, with plain adds going under
 * variation 1, and Lookup returns the translation or null.
 */
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    public sealed class WebViewStringTable : QuameRio.WebView.IWebViewStringSource
    {
        /// <summary>
        /// A later add with the same trimmed text and variation replaces the earlier translation.
        /// </summary>
        private readonly Dictionary<(string, int), string> _strings = new();

        public void method_add(string english, string translated)
        {
            Add(english, 1, translated);
        }

        public void method_add_variation(string english, int variation, string translated)
        {
            Add(english, variation, translated);
        }

        private void Add(string english, int variation, string translated)
        {
            if (string.IsNullOrEmpty(english)) return;
            // Variations below 1 are stored as 1.
            if (variation < 1) variation = 1;
            var key = (english.Trim(), variation);
            _strings[key] = translated;
        }

        public int constmethod_count()
        {
            return _strings.Count;
        }

        /// <summary>
        /// The variation is used as given, so a lookup with 0 finds nothing, since those entries
        /// were stored under 1.
        /// </summary>
        public string Lookup(string english, int variation)
        {
            if (string.IsNullOrEmpty(english)) return null;
            return _strings.TryGetValue((english.Trim(), variation), out var result) ? result : null;
        }
    }
}
