/*
 * Adds computed values to TrackLite beside its listed properties: performance date text, performer
 * and composer lists, an album image, local-time dates, per-profile flags and play data for the
 * current profile, and source checks. Favorite and ban changes are shown at once through a
 * per-track overlay dictionary keyed by profile. The setters write the overlay and send the
 * request, and the getters read the overlay before the track's own data. Each overlay entry
 * carries a number from one shared counter, so only the reply to the newest request for a track
 * and profile clears it.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;

namespace Eldelin.Client.Models
{
    // Each ExposeProperty pairs a lowercase name with a TrackLite member; ImportDate is listed as
    // raw_import_date, while a method below returns it in local time.
    [Extension(typeof(TrackLite))]
    [ExposeProperty("title", "Title")]
    [ExposeProperty("sort_key", "SortKey")]
    [ExposeProperty("is_pick", "IsPick")]
    [ExposeProperty("track_number", "TrackNumber")]
    [ExposeProperty("length_seconds", "LengthSeconds")]
    [ExposeProperty("media_number", "MediaNumber")]
    [ExposeProperty("contains_explicit_content", "ContainsExplicitContent")]
    [ExposeProperty("album", "Album")]
    [ExposeProperty("has_lyrics", "HasLyrics")]
    [ExposeProperty("has_lrc", "HasLRC")]
    [ExposeProperty("popularity", "Popularity")]
    [ExposeProperty("content_source", "ContentSource")]
    [ExposeProperty("library_track_id", "LibraryTrackId")]
    [ExposeProperty("is_export_supported", "IsExportSupported")]
    [ExposeProperty("part_name", "PartName")]
    [ExposeProperty("section_name", "SectionName")]
    [ExposeProperty("performance", "Performance")]
    [ExposeProperty("is_available", "IsAvailable")]
    [ExposeProperty("is_corrupt", "IsCorrupt")]
    [ExposeProperty("is_playable", "IsPlayable")]
    [ExposeProperty("is_duplicate", "IsDuplicate")]
    [ExposeProperty("is_hidden", "IsHidden")]
    [ExposeProperty("is_live", "IsLive")]
    [ExposeProperty("tags", "Tags")]
    [ExposeProperty("raw_import_date", "ImportDate")]
    [ExposeProperty("loudness_range", "LoudnessRange")]

    [ExposeProperty("performance_location", "PerformanceLocation")]
    [ExposeProperty("performance_start_date", "PerformanceStartDate")]
    [ExposeProperty("performance_end_date", "PerformanceEndDate")]
    [ExposeProperty("credits", "Credits")]
    [ExposeProperty("format", "Format")]
    [ExposeProperty("file_format", "FileFormat")]
    [ExposeProperty("sample_rate", "SampleRate")]
    [ExposeProperty("bit_depth", "BitDepth")]
    [ExposeProperty("channels", "Channels")]
    [ExposeProperty("debug_type", "DebugType")]
    [ExposeProperty("is_identified", "IsIdentified")]
    public static class brooexposure_BROKERTrackLite
    {
        // True for a concert album or for any album that has a show performance date, whatever the
        // track's own dates are.
        public static bool property_get_is_show(TrackLite track)
        {
            return track.Album.Type == AlbumType.Concert ||
                   track.Album.ShowPerformanceDate != null;
        }

        // Builds the performance date text: one date when both are set and compare equal with ==,
        // or when only one is set; null when neither is set; otherwise "start - end".
        public static string property_get_date(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null)
            {
                // When the two dates differ, control leaves the whole if/else chain and reaches
                // the range return at the end.
                if (track.PerformanceStartDate == track.PerformanceEndDate)
                    return track.PerformanceStartDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate != null && track.PerformanceEndDate == null)
            {
                return track.PerformanceStartDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate != null)
            {
                return track.PerformanceEndDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate == null)
            {
                return null;
            }

            // Reached only when both dates are set and differ, giving for example "3 Mar 2001 - 5
            // Mar 2001".
            return track.PerformanceStartDate.ToWordShortMonthString() +
                   " - " +
                   track.PerformanceEndDate.ToWordShortMonthString();
        }

        // Same cases as the date text above, except that a range returns only its start date, so
        // this gives the first half of a split range.
        public static string property_get_date1(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null)
            {
                if (track.PerformanceStartDate == track.PerformanceEndDate)
                    return track.PerformanceStartDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate != null && track.PerformanceEndDate == null)
            {
                return track.PerformanceStartDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate != null)
            {
                return track.PerformanceEndDate.ToWordShortMonthString();
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate == null)
            {
                return null;
            }

            // Both dates are set and differ here; the end date is left to the next method.
            return track.PerformanceStartDate.ToWordShortMonthString();
        }

        // Gives the second half of a split range: the end date only when both dates are set and
        // differ, and null in every other case.
        public static string property_get_date2(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null)
            {
                if (track.PerformanceStartDate == track.PerformanceEndDate)
                    return null;
            }
            else if (track.PerformanceStartDate != null && track.PerformanceEndDate == null)
            {
                return null;
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate != null)
            {
                return null;
            }
            else if (track.PerformanceStartDate == null && track.PerformanceEndDate == null)
            {
                return null;
            }

            return track.PerformanceEndDate.ToWordShortMonthString();
        }

        // Wraps the credits of type Performer in a ListDataSource in credit order, with no removal
        // of repeats or various-artists entries.
        public static ListDataSource<PerformerLite> property_get_main_performers(TrackLite tl)
        {
            return new ListDataSource<PerformerLite>(tl.Credits.Where(x => x.Type == CreditType.Performer).Select(x => x.Performer));
        }

        // The stored import time is converted to local time before being wrapped; a track with no
        // import time gives null.
        public static NullDate property_get_import_date(TrackLite track)
        {
            if (track.ImportDate.HasValue)
            {
                return track.ImportDate.Value.ToLocalTime().ToNullDate();
            }

            return null;
        }

        // An album without an image falls back to the generic image chosen for that album;
        // otherwise the image helper builds the spec from the album image with the arguments 256
        // and null.
        public static ImageSpec property_get_image(TrackLite o)
        {
            if (o.Album.Image == null)
                return RootBase.Instance.GenericImages.Get(o.Album).GetImageSpec();
            else
                return RootBase.Instance.ImageHelper.GetImageSpec(o.Album.Image, 256, null);
        }

        // Optimistic overlay per track: maps a profile to the state just requested and the
        // sequence number of that request. Its factory returns a fresh empty dictionary, and
        // favorite and ban share one entry per profile.
        static readonly AttachedProperty<TrackLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<TrackLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>>(p => new Dictionary<Profile, Tuple<FavoriteBanState, int>>());

        // One counter for all tracks and both setters, so each request gets a number no earlier
        // request has. Example: favorite (5) then unfavorite (6); the reply to 5 finds 6 stored
        // and is ignored.
        static int _favban_seq = 0;

        // Unfavoriting sends Neutral. The overlay is written and a change notified before the
        // request is sent, so readers see the new state at once.
        public static void method_set_is_favorite(TrackLite o, bool value, Action<string> cb)
        {
            var broker = RootBase.Instance.Broker;
            var account = broker.Accounts.Account;
            var profile = account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var new_state = value ? FavoriteBanState.IsFavorite : FavoriteBanState.Neutral;
            var seq = ++_favban_seq;
            // Overwrites any pending entry for this profile, including a pending ban, and so
            // supersedes that earlier request.
            dict[profile] = Tuple.Create(new_state, seq);
            RootBase.Instance.NotifyChanged(o);
            broker.Library.FavoriteOrBan(profile.ProfileId, o, new_state, res => {
                // A reply whose sequence no longer matches belongs to a superseded request: it
                // leaves the overlay in place and never calls its callback.
                if (!dict.ContainsKey(profile) || dict[profile].Item2 != seq)
                    return;
                // Removing the overlay makes the getters fall back to the track's own per-profile
                // data, and the notify that follows asks readers to refresh from it.
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // Mirrors the favorite setter with IsBanned; unbanning also sends Neutral, and the same
        // overlay entry and counter are used.
        public static void method_set_is_banned(TrackLite o, bool value, Action<string> cb)
        {
            var broker = RootBase.Instance.Broker;
            var account = broker.Accounts.Account;
            var profile = account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var new_state = value ? FavoriteBanState.IsBanned : FavoriteBanState.Neutral;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(new_state, seq);
            RootBase.Instance.NotifyChanged(o);
            broker.Library.FavoriteOrBan(profile.ProfileId, o, new_state, res => {
                if (!dict.ContainsKey(profile) || dict[profile].Item2 != seq)
                    return;
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // False when there is no broker or current profile. A pending overlay wins over the
        // track's data, so a pending ban reads as not a favorite.
        public static bool property_get_is_favorite(TrackLite o)
        {
            var broker = RootBase.Instance.Broker;
            if (broker == null)
                return false;
            var account = broker.Accounts.Account;
            var profile = account.GetCurrentProfile();
            if (profile == null)
                return false;
            var track = (TrackLite)o;
            Tuple<FavoriteBanState, int> overlay;
            if (FavoriteOrBanOverlayProperty.Get(track).TryGetValue(profile, out overlay))
                return overlay.Item1 == FavoriteBanState.IsFavorite;

            return track.IsFavorite[profile];
        }

        // Same order as the favorite getter: no broker or profile gives false, then the overlay,
        // then the track's IsBanned entry for the profile.
        public static bool property_get_is_banned(TrackLite o)
        {
            var broker = RootBase.Instance.Broker;
            if (broker == null)
                return false;
            var account = broker.Accounts.Account;
            var profile = account.GetCurrentProfile();
            if (profile == null)
                return false;
            var track = (TrackLite)o;
            Tuple<FavoriteBanState, int> overlay;
            if (FavoriteOrBanOverlayProperty.Get(track).TryGetValue(profile, out overlay))
                return overlay.Item1 == FavoriteBanState.IsBanned;

            return track.IsBanned[profile];
        }

        // False unless the library supports listen-later and a current profile exists; no overlay
        // is involved here.
        public static bool property_get_is_listen_later(TrackLite o)
        {
            var broker = RootBase.Instance.Broker;
            if (broker == null)
                return false;
            if (!broker.Library.SupportsListenLater)
                return false;

            var account = broker.Accounts.Account;
            var profile = account.GetCurrentProfile();
            if (profile == null)
                return false;
            return ((TrackLite)o).IsListenLater[profile];
        }

        // Returns 0 without a broker. With ShowHidden set it reads the profile's own PlayInfo,
        // otherwise the aggregated play info.
        public static int property_get_play_count(TrackLite o)
        {
            var broker = RootBase.Instance.Broker;
            if (broker == null)
                return 0;

            var profile = broker.Accounts.Account.GetCurrentProfile();
            var track = (TrackLite)o;
            if (RootBase.Instance.ShowHidden)
                return track.PlayInfo[profile].PlayCount;
            return track.PlayInfoAggregated[profile].PlayCount;
        }

        // Chooses the play info source on ShowHidden as the play count does, and turns the last
        // played time into local time, or null when never played.
        public static NullDateTime property_get_last_played_time(TrackLite track)
        {
            DateTime? dt;
            if (RootBase.Instance.ShowHidden)
                dt = track.PlayInfo[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].LastPlayedTime;
            else
                dt = track.PlayInfoAggregated[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].LastPlayedTime;
            if (dt != null)
                return new NullDateTime(dt.Value.ToLocalTime());
            return null;
        }

        // Album main performers come first, then Performer credits, plus ChorusLead credits for
        // classical albums and EnsembleMember credits when the work is marked interesting.
        // Various-artists entries are dropped unless nothing else remains. Example: [Various
        // Artists, A, A] gives [A]; only Various Artists gives that entry once.
        public static IList<PerformerLite> property_get_track_performers_summary(TrackLite t)
        {
            // Exact, case-sensitive genre match on "Classical".
            bool is_classical = t.Album.Genres.Any(x => x == "Classical");
            var piped_performers = t.Album.MainPerformers.Concat(t.Credits.Where(x => x.Type == CreditType.Performer || (is_classical && x.Type == CreditType.ChorusLead)).Select(x => x.Performer));
            if (t.Performance != null && t.Performance.Work.IsWorkInteresting)
                piped_performers = piped_performers.Concat(t.Credits.Where(x => x.Type == CreditType.EnsembleMember).Select(x => x.Performer));

            if (piped_performers.Any(x => !x.IsVariousArtists))
                return piped_performers.Where(x => !x.IsVariousArtists).Distinct().ToList();
            else
                return piped_performers.Distinct().ToList();
        }

        // Ensemble members are listed only when the work is marked interesting, without
        // various-artists entries or repeats; otherwise the list is empty.
        public static IList<PerformerLite> property_get_ensembles(TrackLite t)
        {
            if (t.Performance != null && t.Performance.Work.IsWorkInteresting)
                return t.Credits.Where(x => x.Type == CreditType.EnsembleMember).Select(x => x.Performer).Where(x => !x.IsVariousArtists).Distinct().ToList();
            else
                return new List<PerformerLite>();
        }

        // Decides from ComposerVerbosity whether to show composers. Less and unknown values need a
        // Classical, Vocal or Jazz genre; More also accepts an interesting work; All always shows.
        // Example: More, genre "Rock", interesting work gives composers.
        public static IList<PerformerLite> property_get_composers(TrackLite t)
        {
            bool show_medium_credits = RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All;
            bool is_classical = t.Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");
            // This uses DetailsUtil.IsWorkInteresting, while the performer lists read
            // Work.IsWorkInteresting directly.
            bool work_is_interesting = t.Performance != null && DetailsUtil.IsWorkInteresting(t.Performance.Work);

            switch (RootBase.Instance.ComposerVerbosity)
            {
                case ComposerVerbosity.Less:
                    show_medium_credits = is_classical;
                    break;
                case ComposerVerbosity.More:
                    show_medium_credits = is_classical || work_is_interesting;
                    break;
                case ComposerVerbosity.All:
                    show_medium_credits = true;
                    break;
                default:
                    show_medium_credits = is_classical;
                    break;
            }

            // Composer credits come before the work's composers; unknown-composer entries and
            // repeats are removed.
            if (show_medium_credits)
            {
                var more_credits = t.Credits.Where(x => x.Type == CreditType.Composer).Select(x => x.Performer);
                if (t.Performance != null)
                    more_credits = more_credits.Concat(t.Performance.Work.Composers);
                return more_credits.Where(p => !p.IsUnknownComposer).Distinct().ToList();
            }
            else
                return new List<PerformerLite>();
        }

        // Work composers come first, then Composer credits, with repeats skipped through
        // List.Contains; no verbosity check or unknown-composer filter applies here.
        public static IList<PerformerLite> property_get_track_browser_track_composers(TrackLite t)
        {
            List<PerformerLite> performers = new List<PerformerLite>();
            if (t.Performance != null)
            {
                foreach (var comp in t.Performance.Work.Composers)
                {
                    if (!performers.Contains(comp))
                        performers.Add(comp);
                }
            }

            foreach (var comp in t.Credits.Where(x => x.Type == CreditType.Composer))
            {
                if (!performers.Contains(comp.Performer))
                    performers.Add(comp.Performer);
            }
            return performers;
        }

        // Performer credits in credit order, each performer kept once through List.Contains.
        public static IList<PerformerLite> property_get_track_browser_track_artists(TrackLite t)
        {
            List<PerformerLite> performers = new List<PerformerLite>();

            foreach (var comp in t.Credits.Where(x => x.Type == CreditType.Performer))
            {
                if (!performers.Contains(comp.Performer))
                    performers.Add(comp.Performer);
            }
            return performers;
        }

        // ContentSource holds flags, so a track can match several source checks at once.
        public static bool property_get_is_tidal(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.Tidal);
        }

        public static bool property_get_is_qobuz(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.Qobuz);
        }

        public static bool property_get_is_kkbox(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.KKBox);
        }

        public static bool property_get_is_local(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.Local);
        }

        // True only when Local is set together with at least one other source flag: Local|Tidal
        // gives true, Local alone gives false.
        public static bool property_get_is_local_and_mixed(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.Local) && o.ContentSource != MediaSource.Local;
        }
    }
}
