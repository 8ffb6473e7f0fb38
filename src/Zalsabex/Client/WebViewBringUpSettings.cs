using System;
using System.Globalization;
using Base;
using Zalsabex.BitsManagement;

namespace Zalsabex.Client
{
    /// <summary>
    /// Reads the WebView bring-up idle setting.
    /// </summary>
    /// <remarks>
    /// The setting is read when each view starts up, never latched into a field, so a change continues to the next bring-up without a restart.
    /// A value in the setting store wins; without one the Bits key is read.
    /// </remarks>
    public static class WebViewBringUpSettings
    {
        /// <summary>The setting's key in the setting store.</summary>
        public const string BringUpIdleKey = "webview_bringup_idle_ms";

        /// <summary>What bring-up idle defaults to when nothing is configured. 0 disables the guard.</summary>
        public const int BringUpIdleDefault = 3000;

        /// <summary>
        /// True if the stored value is one this dial holds — a time, or 0 to disable the guard —
        /// and false for a blank, negative or unparseable one.
        /// </summary>
        public static bool IsSet(string stored) => Parse(stored) != null;

        /// <summary>Read from the setting store first, then from Bits, then from the default. Never negative.</summary>
        public static int BringUpIdleMs
        {
            get
            {
                try
                {
                    // A missing root or settings object gives null here, which Parse turns into a
                    // fall-through to Bits.
                    var stored = RootBase.Instance?.Settings?.Get(BringUpIdleKey);
                    var fromSettings = Parse(stored);
                    if (fromSettings != null)
                        return fromSettings.Value;
                }
                catch (Exception x)
                {
                    Log.WriteWarning(@"[WebView] could not read the {0} setting: {1}", BringUpIdleKey, x.Message);
                }
                // Bits is clamped at 0, so a negative value there turns the guard off instead of
                // going negative.
                return Math.Max(0, Bits.Get(@"zalsabex.broo.webview_bringup_idle_ms").GetInt(BringUpIdleDefault));
            }
        }

        /// <summary>
        /// A time in milliseconds, or 0 to turn the guard off.
        /// A plain number is taken as milliseconds, matching the Bits key.
        /// </summary>
        static int? Parse(string stored)
        {
            var text = (stored ?? @"").Trim();
            if (text.Length == 0)
                return null;

            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return null;

            // Fractions round to the nearest millisecond, so "2.6" gives 3.
            var ms = (int)Math.Round(value);
            if (ms > 0)
                return ms;
            // Zero is accepted for "0" itself or any form that parses to exactly zero, such as
            // "0.0". Values like "0.3", which round to 0 but aren't zero, and all negatives give
            // null.
            if (ms == 0 && text == @"0" || value == 0)
                return 0;
            return null;
        }
    }
}
