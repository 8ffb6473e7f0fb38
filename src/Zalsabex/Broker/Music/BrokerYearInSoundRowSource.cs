/*
 * Turns the play history and the music library into Year-in-Sound rows. CreateCore builds the core
 * row from an identity, the version, platform and OS strings given at construction, and the
 * library's content preferences. Select builds play rows and then library rows, feeding the play
 * rows into the library source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Qobuz;

namespace Zalsabex.Broker.Music
{
    // Reads plays and the library into Year-in-Sound rows; this class only translates query results into the row formats.
    internal sealed class BrokerYearInSoundRowSource : IYearInSoundRowSource
    {
        public BrokerYearInSoundRowSource(string core_version, string platform, string os,
            Func<IEnumerable<Play>> plays, IYearInSoundLibrary library, Func<long, string> decode = null)
        {
            this.core_version = core_version;
            this.platform = platform;
            this.os = os;
            this.plays = plays;
            this.library = library;
            // Without a custom decoder, ids are decoded with YearInSoundIds.Decode.
            this.decode = decode ?? YearInSoundIds.Decode;
        }

        public YearInSoundCoreRow CreateCore(YearInSoundIdentity identity, string upload_reason)
        {
            return YearInSoundCoreRowFactory.CreateForCurrentCore(identity.UserId, identity.BrokerId, core_version,
                platform, os, upload_reason, identity.Profiles, library.ContentPreferences);
        }

        public IReadOnlyList<IYearInSoundRow> Select(YearInSoundCoreRow core, YearInSoundSourceState sources = null)
        {
            // A fresh cache is made for each Select call and shared by every PlayFormat lookup
            // within it, so nothing carries over between calls.
            var play_cache = new Dictionary<long, TrackLite>();
            // The plays delegate is invoked anew on each Select rather than once at construction.
            var play_rows = new YearInSoundPlaySource(core, plays(), decode,
                play => library.PlayFormat(play, play_cache)).Rows();
            // The library source receives only the play rows that are YearInSoundPlayRow, plus the
            // optional source state, which may be null.
            var library_rows = new YearInSoundLibrarySource(library, decode).Rows(play_rows.OfType<YearInSoundPlayRow>(), sources);
            // Play rows come first in the result, with library rows appended after them.
            var rows = new List<IYearInSoundRow>(play_rows);
            rows.AddRange(library_rows);
            return rows;
        }

        private readonly string core_version;
        private readonly string platform;
        private readonly string os;
        private readonly Func<IEnumerable<Play>> plays;
        private readonly IYearInSoundLibrary library;
        private readonly Func<long, string> decode;
    }
}
