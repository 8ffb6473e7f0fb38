/*
 * Adds script-visible members to Channels, LyricsResult and Lyrics, with ExposeProperty mapping
 * script names onto existing properties. Channels gains a call that adds a channel to the library
 * and passes the result's Status string to an optional callback. LyricsResult gains a helper that
 * trims a lyrics text around a given span, drops blank lines and wraps the span in a colour markup
 * tag. Lyrics gains its text without blank lines and its id as a string.
 */
using System;
using Zendazo;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    // broomodel
    [Extension(typeof(Channels))]
    [ExposeProperty("by_id", "ById")]
    [ExposeProperty("count", "Count")]
    public static class brooexposure_Channels
    {
        // broomethod
        public static void method_add_to_library(Channels c, Sooid channelid, Action<string> cb)
        {
            // The call goes through the root singleton, not the Channels argument c; a null cb is
            // allowed and simply receives nothing.
            RootBase.Instance.Broker.Radio.AddToLibrary(channelid,
                resultCallback => { if (cb != null) cb(resultCallback.Status); });
        }
    }

    [Extension(typeof(LyricsResult))]
    [ExposeProperty("track", "Track")]
    [ExposeProperty("lyrics", "Lyrics")]
    [ExposeProperty("match_start", "StartOfLongestMatch")]
    [ExposeProperty("match_length", "LengthOfLongestMatch")]
    public static class brooexposure_BROKERLyricsResult
    {
        // broomethod
        public static string constmethod_highlight_lyrics(LyricsResult lr, string text, int offset, int length, string color)
        {
            // Bust out the three main components.
            string pre = text.Substring(0, offset);
            // offset and length must fall within text, or Substring throws
            // ArgumentOutOfRangeException.
            string mainbit = text.Substring(offset, length);
            string post = text.Substring(offset + length);
            // The blank-line pass below would strip a leading newline from post, so it is recorded
            // here and put back afterwards.
            bool leftanewline = (post.Length > 0 && post[0] == '\n');

            // Take out blank lines in all components.
            pre = System.Text.RegularExpressions.Regex.Replace(pre, @"^\s*$\n", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
            // In Multiline mode this deletes each whitespace-only line with its newline; since \s
            // also matches newlines, a run goes in one match, e.g. "a\n\n\nb" becomes "a\nb".
            mainbit = System.Text.RegularExpressions.Regex.Replace(mainbit, @"^\s*$\n", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
            post = System.Text.RegularExpressions.Regex.Replace(post, @"^\s*$\n", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);

            if (leftanewline)
                post = "\n" + post;

            // Truncate the front. Scan backward.
            int i = pre.Length - 1;
            int newlines = 0;
            for (; i >= 0; --i)
            {
                if (pre[i] == '\n')
                {
                    ++newlines;
                    if (newlines == 2)
                    {
                        ++i;
                        break;
                    }
                }
            }

            // ... skip from the last empty line to the end
            if (i > 0)
                pre = pre.Substring(i);

            // Render as markup.
            return QuameRio.TextUtils.Escape(pre) + "[c:" + color + "]" + QuameRio.TextUtils.Escape(mainbit) + "[/]" + QuameRio.TextUtils.Escape(post);
        }
    }

    [Extension(typeof(Lyrics))]
    [ExposeProperty("text", "Text")]
    [ExposeProperty("author", "Author")]
    [ExposeProperty("publisher", "Publisher")]
    public static class brooexposure_BROKERLyrics
    {
        // broomethod
        public static string property_get_text_without_blanklines(Lyrics lyrics)
        {
            return System.Text.RegularExpressions.Regex.Replace(lyrics.Text, @"^\s*$\n", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
        }

        // broomethod
        public static string property_get_lyrics_sooid(Lyrics lyrics)
        {
            // A missing id yields null rather than an empty string.
            return lyrics.LyricsSooid == null ? null : lyrics.LyricsSooid.ToString();
        }
    }
}
