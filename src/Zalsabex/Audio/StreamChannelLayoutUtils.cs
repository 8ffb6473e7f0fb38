/*
 * Converts StreamChannelLayout bit flags to and from four other forms: a channel order, a guess
 * from a bare channel count, a short display label, and a space-separated list of channel names.
 * GetChannelsInOrder splits a combined layout into single-bit values. Parse and ToString map the
 * nine named channels to and from their text names.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Audio
{
    public static class StreamChannelLayoutUtils
    {
        /// <summary>
        /// Yields each set channel bit from the lowest bit upward; this order defines channel index
        /// order in a stream.
        /// </summary>
        public static IEnumerable<StreamChannelLayout> GetChannelsInOrder(this StreamChannelLayout layout)
        {
            // Tests all 32 bits of the value taken as uint. For example, a layout whose value is 9
            // yields the value 1, then the value 8.
            for (int i = 0; i < 32; ++i)
            {
                var bit = 1U << i;
                if (((uint)layout & bit) == bit)
                    yield return (StreamChannelLayout)bit;
            }
        }

        /// <summary>
        /// Maps a bare channel count to a conventional layout; counts outside 1 to 8 and null give
        /// Unknown.
        /// </summary>
        public static StreamChannelLayout GuessChannelLayout(int? channels)
        {
            if (channels == null)
                return StreamChannelLayout.Unknown;
            // For example, 6 gives CH_5_1. A count of 0 or a negative count falls to Unknown.
            switch (channels.Value)
            {
                case 1:
                    return StreamChannelLayout.C;
                case 2:
                    return StreamChannelLayout.Stereo;
                case 3:
                    return StreamChannelLayout.CH_3_0;
                case 4:
                    return StreamChannelLayout.CH_4_0;
                case 5:
                    return StreamChannelLayout.CH_5_0;
                case 6:
                    return StreamChannelLayout.CH_5_1;
                case 7:
                    return StreamChannelLayout.CH_6_1;
                case 8:
                    return StreamChannelLayout.CH_7_1;
                default:
                    return StreamChannelLayout.Unknown;
            }
        }

        public static string ToDisplayString(this StreamChannelLayout layout)
        {
            // Only exact matches get a label. A layout that has any bit more or fewer than a
            // listed one shows as Other, and so does Unknown.
            switch (layout)
            {
                case StreamChannelLayout.C:
                    return "1.0";
                case StreamChannelLayout.Stereo:
                    return "2.0";
                case StreamChannelLayout.CH_2_1:
                    return "2.1";
                case StreamChannelLayout.CH_3_0:
                    return "3.0";
                case StreamChannelLayout.CH_3_1:
                    return "3.1";
                case StreamChannelLayout.CH_4_0:
                    return "4.0";
                case StreamChannelLayout.CH_QUAD:
                    return "Quad";
                case StreamChannelLayout.CH_4_1:
                    return "4.1";
                case StreamChannelLayout.CH_5_0:
                    return "5.0";
                case StreamChannelLayout.CH_5_1:
                    return "5.1";
                case StreamChannelLayout.CH_6_0:
                    return "6.0";
                case StreamChannelLayout.CH_6_1:
                    return "6.1";
                case StreamChannelLayout.CH_7_0:
                    return "7.0";
                case StreamChannelLayout.CH_7_1:
                    return "7.1";
                default:
                    return "Other";
            }
        }

        static readonly char[] _space = new char[] { ' ' };
        /// <summary>
        /// Parses space-separated channel names, combining them with OR; any unrecognised name
        /// makes the whole result Unknown. Null and empty or all-space input also give Unknown.
        /// </summary>
        public static StreamChannelLayout Parse(string? s)
        {
            var retval = StreamChannelLayout.Unknown;
            if (s == null)
                return retval;

            // RemoveEmptyEntries lets repeated spaces through, so "L  R" parses as L and R. Names
            // are matched case-sensitively, so "l" is not recognised.
            var channels = s.Split(_space, StringSplitOptions.RemoveEmptyEntries);
            foreach (var ch in channels)
            {
                switch (ch)
                {
                    // Because the names are combined with OR, repeating one does no harm: "L L R"
                    // gives the same layout as "L R".
                    case "L":
                        retval |= StreamChannelLayout.L;
                        break;
                    case "R":
                        retval |= StreamChannelLayout.R;
                        break;
                    case "C":
                        retval |= StreamChannelLayout.C;
                        break;
                    case "LFE":
                        retval |= StreamChannelLayout.LFE;
                        break;
                    case "RL":
                        retval |= StreamChannelLayout.RL;
                        break;
                    case "RR":
                        retval |= StreamChannelLayout.RR;
                        break;
                    case "SL":
                        retval |= StreamChannelLayout.SL;
                        break;
                    case "SR":
                        retval |= StreamChannelLayout.SR;
                        break;
                    case "SC":
                        retval |= StreamChannelLayout.SC;
                        break;
                    default:
                        // The warning quotes the whole input string, not just the unrecognised
                        // name.
                        Log.WriteWarning("[audio/streamformat] invalid channel layout string: '{0}'", s);
                        return StreamChannelLayout.Unknown;
                }
            }

            return retval;
        }


        /// <summary>
        /// Names channels in fixed bit-test order, not input order, so Parse of this output returns
        /// the same layout; Unknown gives null.
        /// </summary>
        public static string? ToString(this StreamChannelLayout layout)
        {
            // Because this is an extension method, it runs only when called as
            // StreamChannelLayoutUtils.ToString(layout). Writing layout.ToString() calls the
            // enum's own instance method, which takes precedence.
            if (layout == StreamChannelLayout.Unknown)
                return null;
            var strs = new List<string>();
            if ((layout & StreamChannelLayout.L) == StreamChannelLayout.L) strs.Add("L");
            if ((layout & StreamChannelLayout.R) == StreamChannelLayout.R) strs.Add("R");
            if ((layout & StreamChannelLayout.C) == StreamChannelLayout.C) strs.Add("C");
            if ((layout & StreamChannelLayout.LFE) == StreamChannelLayout.LFE) strs.Add("LFE");
            if ((layout & StreamChannelLayout.RL) == StreamChannelLayout.RL) strs.Add("RL");
            if ((layout & StreamChannelLayout.RR) == StreamChannelLayout.RR) strs.Add("RR");
            if ((layout & StreamChannelLayout.SL) == StreamChannelLayout.SL) strs.Add("SL");
            if ((layout & StreamChannelLayout.SR) == StreamChannelLayout.SR) strs.Add("SR");
            if ((layout & StreamChannelLayout.SC) == StreamChannelLayout.SC) strs.Add("SC");
            // Bits outside the nine named channels are left out of the names. A layout made only
            // of such bits gives an empty string.
            return string.Join(" ", strs);
        }
    }
}
