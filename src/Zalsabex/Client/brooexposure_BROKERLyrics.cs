/*
 * Adds template access to lyrics: timed LRC lines parsed from the LRC text, the plain text without
 * blank lines, and the lyrics id as a string. LoadState is a small observable status holder whose
 * Changed event fires only when the status actually changes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuameRio;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    public class LRCLine
    {
        public string Text { get; set; }
        public int TimeMs { get; set; }

        public LRCLine(string text, int timeMs)
        {
            Text = text;
            TimeMs = timeMs;
        }
    }

    [Extension(typeof(Lyrics))]
    [ExposeProperty("text", "Text")]
    [ExposeProperty("author", "Author")]
    [ExposeProperty("publisher", "Publisher")]
    public static class brooexposure_BROKERLyrics
    {
        /// <summary>
        /// Holds the parsed lines for each Lyrics instance; null means they have not been parsed
        /// yet.
        /// </summary>
        private static AttachedProperty<Lyrics, IList<LRCLine>> LRCLinesProperty =
            new AttachedProperty<Lyrics, IList<LRCLine>>(x => null);

        public static IList<LRCLine> property_get_lrc_lines(Lyrics lyrics)
        {
            if (lyrics.LRC == null)
                return null;

            // Parsing happens on the first read for a Lyrics object, and the stored list is
            // returned on later reads.
            var lines = LRCLinesProperty.Get(lyrics);
            if (lines == null)
            {
                lines = new List<LRCLine>();
                // Each match is one time tag plus the rest of its line. Lines without a tag are
                // skipped.
                foreach (Match m in lrcRegex.Matches(lyrics.LRC))
                {
                    if (int.TryParse(m.Groups[1].Value, out int mins) &&
                        int.TryParse(m.Groups[2].Value, out int secs) &&
                        int.TryParse(m.Groups[3].Value, out int centis))
                    {
                        // Minutes may have more than two digits, and the fraction is in
                        // hundredths: [01:23.45] gives 60000 + 23000 + 450 = 83450 ms.
                        int timeMs = mins * 60000 + secs * 1000 + centis * 10;
                        string text = m.Groups[4].ToString();
                        lines.Add(new LRCLine(text, timeMs));
                    }
                }
                LRCLinesProperty.Set(lyrics, lines);
            }
            return lines;
        }

        public static string property_get_text_without_blanklines(Lyrics lyrics)
        {
            // Multiline mode makes ^ and $ match at each line, so every whitespace-only line is
            // removed together with its newline.
            return Regex.Replace(lyrics.Text, @"^\s*$\n", string.Empty, RegexOptions.Multiline);
        }

        public static string property_get_lyrics_sooid(Lyrics lyrics)
        {
            return lyrics.LyricsSooid?.ToString();
        }

        private static readonly Regex lrcRegex = new Regex(@"\[(\d{2,}):(\d{2})\.(\d{2})\](.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }

    public class LoadState
    {
        public enum StatusEnum
        {
            Unloaded,
            Loading,
            Loaded,
            ErrorNetwork,
            ErrorUnknown
        }

        StatusEnum _loadStatusEnum;

        public StatusEnum LoadStatusEnum
        {
            get => _loadStatusEnum;

            set
            {
                // Setting the current status again raises nothing, and StatusString changes never
                // raise Changed.
                if (_loadStatusEnum != value)
                {
                    _loadStatusEnum = value;
                    Changed?.Invoke(this);
                }
            }
        }

        public string StatusString { get; set; }

        public bool IsLoading
        {
            get { return LoadStatusEnum == StatusEnum.Loading; }
        }

        public bool IsLoaded
        {
            get { return LoadStatusEnum == StatusEnum.Loaded; }
        }

        /// <summary>
        /// Both error kinds count as errors; IsNetworkError singles out the network case.
        /// </summary>
        public bool IsError
        {
            get { return LoadStatusEnum == StatusEnum.ErrorNetwork || LoadStatusEnum == StatusEnum.ErrorUnknown; }
        }

        public bool IsNetworkError
        {
            get { return LoadStatusEnum == StatusEnum.ErrorNetwork; }
        }

        public event Action<LoadState> Changed;

        public LoadState()
        {
            _loadStatusEnum = StatusEnum.Unloaded;
        }

        public override string ToString()
        {
            return $"LoadState: {LoadStatusEnum} ({StatusString})";
        }
    }
}
