/*
 * Maps outgoing request URLs onto paths under one gateway host, in three stages, each gated by its
 * own bit flag read with false as the fallback. Rewrite tries the rules in order and returns at
 * the first match, so earlier rules win, and once a stage's flag is off no later stage runs. Two
 * local helpers do the matching: one swaps a fixed prefix, the other turns a vendor subdomain into
 * a path segment.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using Base;
using static Base.EasyHttp;
using Zalsabex.BitsManagement;

namespace Zalsabex.Client
{
    internal class ApiGatewayUrlRewriter : IUrlRewriter
    {
        readonly Bit _bit_phase1 = Bits.Get("zalsabex.base.api_gateway_phase_1");
        readonly Bit _bit_phase2 = Bits.Get("zalsabex.base.api_gateway_phase_2");
        readonly Bit _bit_phase3 = Bits.Get("zalsabex.base.api_gateway_phase_3");

        /// <summary>
        /// Counts calls that get past the early checks; only the call that moves it to 1 adjusts
        /// the connection limit.
        /// </summary>
        int first_rewrite = 0;

        public bool Rewrite(string url, out string new_url)
        {
            new_url = null;
            if (!_bit_phase1.GetBool(false))
                return false;

            // URLs already on the gateway are returned unchanged, so a second pass cannot nest
            // them.
            if (url.StartsWith(@"https://api.musicvendor.example", StringComparison.Ordinal))
                return false;

            // Interlocked keeps the one-time setup to a single call even when several threads
            // rewrite at once.
            var first_rewrite = Interlocked.Increment(ref this.first_rewrite) == 1;
            if (first_rewrite)
            {
                var sp = ServicePointManager.FindServicePoint(new Uri("https://api.musicvendor.example/"));
                // Only raises the limit; a value already at or above 100 is kept.
                if (sp.ConnectionLimit < 100)
                    sp.ConnectionLimit = 100;
            }

            // Phase 2 runs the subdomain rule again without this exclusion, so hosts such as
            // download.musicvendor.example are rewritten only once that flag is on.
            if (!(new[] { "https://updates.musicvendor-legacy.example", "https://accounts5.musicvendor-legacy.example", "https://download.musicvendor.example", "https://bits.musicvendor.example", "https://auth.musicvendor.example" }).Any(prefix => url.StartsWith(prefix, StringComparison.Ordinal)))
            {
                if (Rewrite_SlashZalsabexLabsSubDomainHosts(out new_url))
                    return true;
            }

            if (Rewrite_PrefixReplacement(@"https://profileimages.musicvendor-storage.example", @"https://api.musicvendor.example/profileimages", out new_url))
                return true;

            if (!_bit_phase2.GetBool(false))
                return false;

            if (Rewrite_SlashZalsabexLabsSubDomainHosts(out new_url))
                return true;
            if (Rewrite_PrefixReplacement(@"https://accounts5.musicvendor-legacy.example", @"https://api.musicvendor.example/accounts5", out new_url))
                return true;
            if (Rewrite_PrefixReplacement(@"https://updates.musicvendor-legacy.example", @"https://api.musicvendor.example/updates", out new_url))
                return true;

            if (!_bit_phase3.GetBool(false))
                return false;

            if (Rewrite_PrefixReplacement(@"https://api.tidal.com", @"https://api.musicvendor.example/tidalapi", out new_url))
                return true;
            if (Rewrite_PrefixReplacement(@"https://www.qobuz.com", @"https://api.musicvendor.example/qobuzapi", out new_url))
                return true;
            if (Rewrite_PrefixReplacement(@"https://api.kkbox.com", @"https://api.musicvendor.example/kkboxapi", out new_url))
                return true;
            if (Rewrite_PrefixReplacement(@"https://ws.audioscrobbler.com", @"https://api.musicvendor.example/lastfmapi", out new_url))
                return true;

            return false;

            bool Rewrite_PrefixReplacement(string from, string to, out string rewritten_url)
            {
                if (url.StartsWith(from, StringComparison.Ordinal))
                {
                    rewritten_url = string.Concat(to.AsSpan(), url.AsSpan(from.Length));
                    return true;
                }
                rewritten_url = null;
                return false;
            }

            bool Rewrite_SlashZalsabexLabsSubDomainHosts(out string rewritten_url)
            {
                rewritten_url = Regex.Replace(url, @"https://([\w\d_-]+)\.musicvendor.example", @"https://api.musicvendor.example/$1");
                // An unchanged string means nothing matched, so the output is reset to null to go
                // with the false result.
                if (rewritten_url == url)
                {
                    rewritten_url = null;
                    return false;
                }

                return true;
            }
        }
    }
}
