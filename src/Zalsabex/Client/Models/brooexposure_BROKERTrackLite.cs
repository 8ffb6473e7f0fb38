/*
 * Static helpers attached to TrackLite derive display values from its raw fields: performance date
 * strings, performer and composer lists filtered by genre and settings, source flags, images, and
 * per-profile favorite, ban, listen-later and play values. The attributes pair snake_case names
 * with TrackLite property names. Per-profile values are read through RootBase.Instance, which
 * looks up the broker's current profile on every call. Several getters return false or zero when
 * there is no broker or profile. Favorite and ban changes show at once through an overlay attached
 * to each track, which is cleared when the reply to the latest request arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using QuameRio;
using Zalsabex.Broker.Api;
using static Zalsabex.Extensions;

namespace Zalsabex.Client.Models
{
    [Zendazo.ExposeProperty("title", "Title")]
    [Zendazo.ExposeProperty("sort_key", "SortKey")]
    [Zendazo.ExposeProperty("is_pick", "IsPick")]
    [Zendazo.ExposeProperty("track_number", "TrackNumber")]
    [Zendazo.ExposeProperty("length_seconds", "LengthSeconds")]
    [Zendazo.ExposeProperty("media_number", "MediaNumber")]
    [Zendazo.ExposeProperty("contains_explicit_content", "ContainsExplicitContent")]
    [Zendazo.ExposeProperty("album", "Album")]
    [Zendazo.ExposeProperty("has_lyrics", "HasLyrics")]
    [Zendazo.ExposeProperty("has_lrc", "HasLRC")]
    [Zendazo.ExposeProperty("popularity", "Popularity")]
    [Zendazo.ExposeProperty("content_source", "ContentSource")]
    [Zendazo.ExposeProperty("library_track_id", "LibraryTrackId")]
    [Zendazo.ExposeProperty("is_export_supported", "IsExportSupported")]
    [Zendazo.ExposeProperty("part_name", "PartName")]
    [Zendazo.ExposeProperty("section_name", "SectionName")]
    [Zendazo.ExposeProperty("performance", "Performance")]
    [Zendazo.ExposeProperty("is_available", "IsAvailable")]
    [Zendazo.ExposeProperty("is_corrupt", "IsCorrupt")]
    [Zendazo.ExposeProperty("is_playable", "IsPlayable")]
    [Zendazo.ExposeProperty("is_duplicate", "IsDuplicate")]
    [Zendazo.ExposeProperty("is_hidden", "IsHidden")]
    [Zendazo.ExposeProperty("is_live", "IsLive")]
    [Zendazo.ExposeProperty("tags", "Tags")]
    [Zendazo.ExposeProperty("raw_import_date", "ImportDate")]
    [Zendazo.ExposeProperty("loudness_range", "LoudnessRange")]
    [Zendazo.ExposeProperty("performance_location", "PerformanceLocation")]
    [Zendazo.ExposeProperty("performance_start_date", "PerformanceStartDate")]
    [Zendazo.ExposeProperty("performance_end_date", "PerformanceEndDate")]
    [Zendazo.ExposeProperty("credits", "Credits")]
    [Zendazo.ExposeProperty("format", "Format")]
    [Zendazo.ExposeProperty("file_format", "FileFormat")]
    [Zendazo.ExposeProperty("sample_rate", "SampleRate")]
    [Zendazo.ExposeProperty("bit_depth", "BitDepth")]
    [Zendazo.ExposeProperty("channels", "Channels")]
    [Zendazo.ExposeProperty("debug_type", "DebugType")]
    [Zendazo.ExposeProperty("is_identified", "IsIdentified")]
    [Zendazo.Extension(typeof(TrackLite))]
    public static class brooexposure_BROKERTrackLite
    {
        public static bool property_get_is_show(TrackLite track)
        {
            // A track counts as a show either when its album is a performance album or when the
            // album carries a show performance date, even if its type is not Show.
            return track.Album.Type == AlbumType.Show || track.Album.ShowPerformanceDate != null;
        }

        // Builds one date string from the performance range. Equal dates, or a single date, give
        // that date. No dates give null. Two different dates give "start - end", each part
        // formatted with ToWordShortMonthString.
        public static string property_get_date(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null && track.PerformanceStartDate == track.PerformanceEndDate) return track.PerformanceStartDate.ToWordShortMonthString();
            if (track.PerformanceStartDate != null && track.PerformanceEndDate == null) return track.PerformanceStartDate.ToWordShortMonthString();
            if (track.PerformanceStartDate == null && track.PerformanceEndDate != null) return track.PerformanceEndDate.ToWordShortMonthString();
            if (track.PerformanceStartDate == null && track.PerformanceEndDate == null) return null;

            return "" + track.PerformanceStartDate.ToWordShortMonthString() + " - " + track.PerformanceEndDate.ToWordShortMonthString() + "";
        }

        // Handles the same cases as property_get_date, except that two different dates yield only
        // the start date, so together with property_get_date2 it splits a range into its two ends.
        public static string property_get_date1(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null && track.PerformanceStartDate == track.PerformanceEndDate) return track.PerformanceStartDate.ToWordShortMonthString();
            if (track.PerformanceStartDate != null && track.PerformanceEndDate == null) return track.PerformanceStartDate.ToWordShortMonthString();
            if (track.PerformanceStartDate == null && track.PerformanceEndDate != null) return track.PerformanceEndDate.ToWordShortMonthString();
            if (track.PerformanceStartDate == null && track.PerformanceEndDate == null) return null;

            return "" + track.PerformanceStartDate.ToWordShortMonthString() + "";
        }

        // Returns the end date only when both dates are set and differ; in every other case
        // property_get_date1 already holds the whole date, so this returns null.
        public static string property_get_date2(TrackLite track)
        {
            if (track.PerformanceStartDate != null && track.PerformanceEndDate != null && track.PerformanceStartDate == track.PerformanceEndDate) return null;
            if (track.PerformanceStartDate != null && track.PerformanceEndDate == null) return null;
            if (track.PerformanceStartDate == null && track.PerformanceEndDate != null) return null;
            if (track.PerformanceStartDate == null && track.PerformanceEndDate == null) return null;

            return "" + track.PerformanceEndDate.ToWordShortMonthString() + "";
        }

        public static ListDataSource<PerformerLite> property_get_main_performers(TrackLite tl)
        {
            // Keeps only MainPerformer credits, in credit order, with duplicates kept.
            return new ListDataSource<PerformerLite>(tl.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer));
        }

        // A missing import date stays null and is not converted.
        public static Zalsabex.NullDate property_get_import_date(TrackLite track)
        {
            if (track.ImportDate == null) return null;
            return track.ImportDate.Value.ToNullDate();
        }

        // When the album has no image of its own, a generic image chosen for the album is used;
        // otherwise ImageHelper is asked for the album's image.
        public static ImageSpec property_get_image(TrackLite o)
        {
            if (o.Album.Image == null) return RootBase.Instance.GenericImages.Get(o.Album).GetImageSpec();
            return RootBase.Instance.ImageHelper.GetImageSpec(o.Album.Image, 256, null);
        }

        // Per-track overlay of pending favorite or ban changes, keyed by profile; each entry holds
        // the requested state and the sequence number of the request that set it. Favorite and ban
        // share one entry per profile, so a later call of either setter replaces the other's
        // pending state.
        static readonly AttachedProperty<TrackLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<TrackLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>>(p => new Dictionary<Profile, Tuple<FavoriteBanState, int>>());
        // Request counter shared by every track and by both setters; each request takes a new
        // value so its reply can tell whether it is still the latest.
        static int _favban_seq = 0;

        // Writes the wanted state to the overlay and notifies listeners before the broker call, so
        // the getters report the new value at once. Unsetting writes None, so the overlay then
        // reads as neither favorite nor banned.
        public static void method_set_is_favorite(TrackLite o, bool value, Action<String> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Favorite : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(state, seq);
            RootBase.Instance.NotifyChanged(o);
            Zalsabex.Client.RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, res =>
                {
                    Tuple<FavoriteBanState, int> current;
                    // A reply whose sequence number no longer matches the overlay entry belongs to
                    // a superseded request and is ignored, including its callback. Example:
                    // favorite with seq 5, then unfavorite with seq 6; when the reply for 5
                    // arrives the entry holds 6, so the pending None stays in place.
                    if (!dict.TryGetValue(profile, out current) || current.Item2 != seq) return;
                    // Once the latest request is answered, the overlay entry is removed and the
                    // getters read the track's own per-profile values again.
                    dict.Remove(profile);
                    RootBase.Instance.NotifyChanged(o);
                    cb((string)res.Status);
                });
        }

        // Mirrors method_set_is_favorite with Ban as the set state; the same sequence check keeps
        // a stale reply from removing a newer pending change.
        public static void method_set_is_banned(TrackLite o, bool value, Action<String> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Ban : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(state, seq);
            RootBase.Instance.NotifyChanged(o);
            Zalsabex.Client.RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, res =>
                {
                    Tuple<FavoriteBanState, int> current;
                    if (!dict.TryGetValue(profile, out current) || current.Item2 != seq) return;
                    dict.Remove(profile);
                    RootBase.Instance.NotifyChanged(o);
                    cb((string)res.Status);
                });
        }

        // A pending overlay entry takes precedence over the stored per-profile flag; an entry
        // holding Ban or None reads as not favorite.
        public static bool property_get_is_favorite(TrackLite o)
        {
            if(RootBase.Instance.Broker == null)
                return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null)
                return false;
            Tuple<FavoriteBanState, int> overlayState;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out overlayState))
                return overlayState.Item1 == FavoriteBanState.Favorite;
            return o.IsFavorite[profile];
        }

        // As with the favorite getter, a pending entry decides the answer, so a pending favorite
        // reads as not banned.
        public static bool property_get_is_banned(TrackLite o)
        {
            if(RootBase.Instance.Broker == null)
                return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null)
                return false;
            Tuple<FavoriteBanState, int> overlayState;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out overlayState))
                return overlayState.Item1 == FavoriteBanState.Ban;
            return o.IsBanned[profile];
        }
        // Returns false whenever listen-later cannot apply: there is no broker, the library lacks
        // listen-later support, or there is no current profile.
        public static bool property_get_is_listen_later(TrackLite o)
        {
            if(RootBase.Instance.Broker == null)
                return false;
            if (!RootBase.Instance.Broker.Library.SupportsListenLater)
                return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null)
                return false;
            return o.IsListenLater[profile];
        }

        // With ShowHidden set, the count comes from the profile's PlayInfo; otherwise it comes
        // from PlayInfoAggregated for the same profile.
        public static int property_get_play_count(TrackLite o)
        {
            if(RootBase.Instance.Broker == null)
                return 0;
            if (RootBase.Instance.ShowHidden)
                return o.PlayInfo[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].PlayCount;
            return o.PlayInfoAggregated[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].PlayCount;
        }

        // Uses the same ShowHidden choice as the play count and converts a present time to local
        // time before wrapping it.
        public static NullDateTime property_get_last_played_time(TrackLite track)
        {
            DateTime? time = null;
            if (RootBase.Instance.ShowHidden)
                time = track.PlayInfo[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].LastPlayedTime;
            else
                time = track.PlayInfoAggregated[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()].LastPlayedTime;
            if(time == null)
                return null;
            return new NullDateTime(time.Value.ToLocalTime());
        }

        public static IList<PerformerLite> property_get_track_performers_summary(TrackLite t)
        {
            // Classical albums also show Performer credits, not only MainPerformer credits.
            var is_classical = t.Album.Genres.Any(x => x == "Classical");
            // Album main performers come first, followed by the track's matching credits.
            var base_performers = t.Album.MainPerformers.Concat(t.Credits.Where(x => x.Type == CreditType.MainPerformer || (is_classical && x.Type == CreditType.Performer)).Select(x => x.Performer));
            // Ensembles are added only when the work counts as interesting.
            if (t.Performance != null && t.Performance.Work.IsWorkInteresting)
            {
                base_performers = base_performers.Concat(t.Credits.Where(x => x.Type == CreditType.Ensemble).Select(x => x.Performer));
            }
            // Various Artists entries are dropped whenever at least one other performer remains,
            // and are kept only when nothing else is left. Example: album main performers [Various
            // Artists] plus credit A give [A]; with no credits the result is [Various Artists].
            // Duplicates are removed with Distinct.
            if (base_performers.Any(x => !x.IsVariousArtists))
                return base_performers.Where(x => !x.IsVariousArtists).Distinct().ToList();
            else
                return base_performers.Distinct().ToList();
        }

        // Returns ensemble credits without Various Artists and without duplicates, but only when
        // the performance's work counts as interesting; otherwise it returns an empty list.
        public static IList<PerformerLite> property_get_ensembles(TrackLite t)
        {
            if (t.Performance != null && t.Performance.Work.IsWorkInteresting)
            {
                return t.Credits.Where(x => x.Type == CreditType.Ensemble).Select(x => x.Performer).Where(x => !x.IsVariousArtists).Distinct().ToList();
            }
            return new List<PerformerLite>();
        }

        public static IList<PerformerLite> property_get_composers(TrackLite t)
        {
            bool show_composers = RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All;
            // Unlike the performer summary, this genre test also accepts Vocal and Jazz.
            var is_classical = t.Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");
            var is_work_interesting = t.Performance != null && DetailsUtil.IsWorkInteresting(t.Performance.Work);
            // Moderate shows composers for classical-like genres, More also for interesting works,
            // All always; any other setting falls back to the genre check.
            if (RootBase.Instance.ComposerVerbosity == ComposerVerbosity.Moderate) show_composers = is_classical;
            else if (RootBase.Instance.ComposerVerbosity == ComposerVerbosity.More) show_composers = is_classical || is_work_interesting;
            else if (RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All) show_composers = true;
            else show_composers = is_classical;

            if (show_composers)
            {
                // Composer credits come first, then the work's composers when there is a
                // performance; unknown-composer entries are dropped and duplicates are removed.
                var composers = t.Credits.Where(x => x.Type == CreditType.Composer).Select(x => x.Performer);
                if (t.Performance != null)
                    composers = composers.Concat(t.Performance.Work.Composers);
                return composers.Where(p => !p.IsUnknownComposer).Distinct().ToList();
            }
            else
                return new List<PerformerLite>();
        }

        // Lists composers without any verbosity or genre check. The work's composers come first,
        // then composer credits not already present. Duplicates are skipped with List.Contains,
        // and unknown composers are not filtered out.
        public static IList<PerformerLite> property_get_track_browser_track_composers(TrackLite t)
        {
            var result = new List<PerformerLite>();
            if (t.Performance != null)
            {
                foreach (var composer in t.Performance.Work.Composers)
                {
                    if (!result.Contains(composer))
                        result.Add(composer);
                }
            }

            foreach (var credit in t.Credits)
            {
                if (credit.Type == CreditType.Composer && !result.Contains(credit.Performer))
                {
                    result.Add(credit.Performer);
                }
            }

            return result;
        }

        // Builds the artist list from track credits only; album main performers are not included.
        public static IList<PerformerLite> property_get_track_browser_track_artists(TrackLite t)
        {
            var result = new List<PerformerLite>();

            // Keeps the first occurrence of each MainPerformer credit in credit order; Various Artists is
            // not filtered out.
            foreach (var credit in t.Credits)
            {
                if (credit.Type == CreditType.MainPerformer && !result.Contains(credit.Performer))
                {
                    result.Add(credit.Performer);
                }
            }

            return result;
        }

        // ContentSource is tested as a flag set, so a track can report several sources at once.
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

        // True only when Local is combined with at least one other source: Local alone gives
        // false, while Local with Tidal gives true.
        public static bool property_get_is_local_and_mixed(TrackLite o)
        {
            return o.ContentSource.HasFlag(MediaSource.Local) && o.ContentSource != MediaSource.Local;
        }

        public static Image property_get_disc_image(TrackLite o)
        {
            return DiscImage(o.Album, o.MediaNumber);
        }

        // Returns a per-disc image only when BoxSetsBit is enabled and the album has two or more
        // discs; the first disc whose MediaNumber matches decides the result.
        public static Image DiscImage(AlbumLite album, int medianumber)
        {
            if (!BoxSetsBit.Enabled)
                return null;
            var discs = album?.Discs;
            if (discs == null || discs.Count < 2)
                return null;
            foreach (var disc in discs)
            {
                if (disc.MediaNumber == medianumber)
                {
                    if (disc.Image == null)
                        return null;
                    // A disc image with the same ImageId as the album image counts as no disc
                    // image, so null is returned.
                    if (album.Image != null && disc.Image.ImageId != null && disc.Image.ImageId == album.Image.ImageId)
                        return null;
                    return disc.Image;
                }
            }
            // Reached when no disc matches the media number.
            return null;
        }
    }
}
