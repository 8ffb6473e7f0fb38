/*
 * Extends the broker's AlbumLite with derived values and per-profile actions, each a static method
 * taking the album, while the attributes pair snake-case keys with the album's own properties.
 * Most getters combine album fields with localization, image or generic-image helpers reached
 * through RootBase.Instance. Rating, favorite and ban are read from the current profile, and a
 * pending value in an in-memory overlay attached to the album wins over the album's stored
 * per-profile data. The setters write that overlay and call NotifyChanged before the broker
 * request, then remove the overlay entry and notify again when the broker calls back, so readers
 * see the new value at once and fall back to the stored value afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Base;
using Zendazo;
using Meltelio;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Client.Models
{
    //
    // !!! SUPPRESS LINE WRAPPING !!!
    //
    [Zendazo.ExtensionAttribute (typeof(Zalsabex.Broker.Api.AlbumLite))]
    [Zendazo.ExposePropertyAttribute ("content_source", "ContentSource")]
    [Zendazo.ExposePropertyAttribute ("raw_title", "Title")]
    [Zendazo.ExposePropertyAttribute ("sort_key", "SortKey")]
    [Zendazo.ExposePropertyAttribute ("main_performers", "MainPerformers")]
    [Zendazo.ExposePropertyAttribute ("original_release_date", "OriginalReleaseDate")]
    [Zendazo.ExposePropertyAttribute ("recording_start_date", "RecordingStartDate")]
    [Zendazo.ExposePropertyAttribute ("recording_end_date", "RecordingEndDate")]
    [Zendazo.ExposePropertyAttribute ("release_date", "ReleaseDate")]
    [Zendazo.ExposePropertyAttribute ("raw_import_date", "ImportDate")]
    [Zendazo.ExposePropertyAttribute ("is_pick", "IsPick")]
    [Zendazo.ExposePropertyAttribute ("contains_explicit_content", "ContainsExplicitContent")]
    [Zendazo.ExposePropertyAttribute ("max_media_number", "MaxMediaNumber")]
    [Zendazo.ExposePropertyAttribute ("media_count", "MediaCount")]
    [Zendazo.ExposePropertyAttribute ("discs", "Discs")]
    [Zendazo.ExposePropertyAttribute ("is_export_supported", "IsExportSupported")]
    [Zendazo.ExposePropertyAttribute ("type", "Type")]
    [Zendazo.ExposePropertyAttribute ("labels", "Labels")]
    [Zendazo.ExposePropertyAttribute ("tags", "Tags")]
    [Zendazo.ExposePropertyAttribute ("is_duplicate", "IsDuplicate")]
    [Zendazo.ExposePropertyAttribute ("is_live", "IsLive")]
    [Zendazo.ExposePropertyAttribute ("is_bootleg", "IsBootleg")]
    [Zendazo.ExposePropertyAttribute ("is_compilation", "IsCompilation")]
    [Zendazo.ExposePropertyAttribute ("version", "Version")]
    [Zendazo.ExposePropertyAttribute ("album_format", "AlbumFormat")]
    [Zendazo.ExposePropertyAttribute ("genres", "Genres")]
    [Zendazo.ExposePropertyAttribute ("genreobjects", "GenreObjects")]
    [Zendazo.ExposePropertyAttribute ("performed_by_sort_key", "PerformedBySortKey")]
    [Zendazo.ExposePropertyAttribute ("loudness_range", "LoudnessRange")]
    [Zendazo.ExposePropertyAttribute ("library_album_id", "LibraryAlbumId")]
    [Zendazo.ExposePropertyAttribute ("zalsabex_album_id", "ZalsabexAlbumId")]
    [Zendazo.ExposePropertyAttribute ("popularity", "Popularity")]
    [Zendazo.ExposePropertyAttribute ("is_various_artists", "IsVariousArtists")]
    [Zendazo.ExposePropertyAttribute ("is_identified", "IsIdentified")]
    [Zendazo.ExposePropertyAttribute ("show_venue_name", "ShowVenueName")]
    [Zendazo.ExposePropertyAttribute ("show_venue_city", "ShowVenueCity")]
    [Zendazo.ExposePropertyAttribute ("show_venue_state", "ShowVenueState")]
    [Zendazo.ExposePropertyAttribute ("show_venue_country", "ShowVenueCountry")]
    [Zendazo.ExposePropertyAttribute ("show_performance_date", "ShowPerformanceDate")]
    [Zendazo.ExposePropertyAttribute ("show_notes", "ShowNotes")]
    public  static class brooexposure_BROKERAlbumLite
    {
        // Property getter
        public static Boolean property_get_is_show (Zalsabex.Broker.Api.AlbumLite album)
        {
            // Either condition is enough: an album of another type still counts as a show once it
            // has a performance date.
            return album.Type == AlbumType.Show || album.ShowPerformanceDate != null;
        }

        public static String property_get_title (Zalsabex.Broker.Api.AlbumLite album)
        {
            return RootBase.Instance.Localization.GetLocalizedAlbumTitle (album);
        }

        public static String property_get_filter_key (Zalsabex.Broker.Api.AlbumLite a)
        {
            return RootBase.Instance.Localization.GetAlbumFilterKey (a);
        }

        public static String property_get_performedby_filter_key (Zalsabex.Broker.Api.AlbumLite a)
        {
            return RootBase.Instance.Localization.GetAlbumPerformedByFilterKey (a);
        }

        public static String property_get_smart_split_title (Zalsabex.Broker.Api.AlbumLite album)
        {
            // Splits the same localized title that property_get_title returns, using the
            // album-title flavor of the splitter.
            return SmartSplitHelper.Split (RootBase.Instance.Localization.GetLocalizedAlbumTitle (album),
SmartSplitFlavor.AlbumTitle);
        }

        public static Boolean property_get_is_classical (Zalsabex.Broker.Api.AlbumLite albumlite)
        {
            // Looks for an exact "Classical" entry in the album's genre collection.
            return albumlite.Genres.Contains ("Classical");
        }

        public static Boolean property_get_is_jazz_or_vocal (Zalsabex.Broker.Api.AlbumLite albumlite)
        {
            return albumlite.Genres.Contains ("Jazz") || albumlite.Genres.Contains ("Vocal");
        }

        public static String property_get_compact_format (Zalsabex.Broker.Api.AlbumLite albumlite)
        {
            // An album without a format yields null rather than passing null to the format helper.
            if (albumlite.AlbumFormat == null)
            {
                return null;
            }
            return brooexposure_BROKERAlbumFormat.property_get_compact_string (albumlite.AlbumFormat);
        }

        public static String property_get_performed_by_links (Zalsabex.Broker.Api.AlbumLite albumlite)
        {
            return RootBase.Instance.Localization.GetLocalizedAlbumArtist (albumlite);
        }

        public static String property_get_performed_by (Zalsabex.Broker.Api.AlbumLite albumlite)
        {
            // Same localized artist text as property_get_performed_by_links, with service links
            // stripped out.
            return ServiceLinkHelper.RemoveLinks (RootBase.Instance.Localization.GetLocalizedAlbumArtist (albumlite));
        }

        public static NullDate property_get_date (Zalsabex.Broker.Api.AlbumLite o)
        {
            // Falls through in a fixed order: original release date, then release date, then show
            // performance date. An album with only a ReleaseDate returns that, and one with none
            // of the three returns null.
            if (o.OriginalReleaseDate != null)
            {
                return o.OriginalReleaseDate;
            }
            if (o.ReleaseDate != null)
            {
                return o.ReleaseDate;
            }
            if (o.ShowPerformanceDate != null)
            {
                return o.ShowPerformanceDate;
            }
            return null;
        }

        public static Int32? property_get_rating (Zalsabex.Broker.Api.AlbumLite o)
        {
            // The current profile's own rating wins; the editorial rating is used only when no
            // profile rating is found.
            var r = property_get_profile_rating (o);
            if (r != null)
                return r;
            return property_get_editorial_rating (o);
        }

        // Pending ratings per album, keyed by profile, holding values set locally but not yet
        // confirmed by the broker. Get creates an empty dictionary the first time an album is
        // asked for. A stored null is a pending cleared rating, so the key's presence matters, not
        // its value.
        private static readonly AttachedProperty<Zalsabex.Broker.Api.AlbumLite, Dictionary<Profile, Int32?>> RatingOverlayProperty = new AttachedProperty<Zalsabex.Broker.Api.AlbumLite, Dictionary<Profile, Int32?>>(
            p =>
            {
                return new Dictionary<Profile, Int32?> ();
            }
        );

        public static Int32? property_get_profile_rating (Zalsabex.Broker.Api.AlbumLite o)
        {
            // With no per-profile rating data on the album, the result is null without looking at
            // the overlay.
            if (o.ProfileRating == null)
                return null;

            if (RootBase.Instance.Broker != null)
            {
                var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
                if (profile != null)
                {
                    Int32? rating;
                    // TryGetValue lets a pending null rating hide the stored one, so clearing a
                    // rating shows as cleared before the broker answers.
                    if (RatingOverlayProperty.Get (o).TryGetValue (profile, out rating))
                        return rating;
                    return o.ProfileRating [profile];
                }
            }
            
            return null;
        }

        public static void method_set_profile_rating (Zalsabex.Broker.Api.AlbumLite o, Int32? value, Action<String> cb)
        {
            // Unlike the getter, nothing here checks for a missing broker or profile, so both must
            // exist when this is called.
            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            var dict = RatingOverlayProperty.Get (o);
            // The overlay is written and change listeners told before the request, so the UI shows
            // the new rating at once.
            dict [profile] = value;
            RootBase.Instance.NotifyChanged (o);
            RootBase.Instance.Broker.Library.SetProfileRating (profile.ProfileId, o, value, (Result res) => 
                {
                    // The entry is removed whatever the result status, so the getter reverts to
                    // o.ProfileRating; the status is then handed to cb as a string.
                    dict.Remove (profile);
                    RootBase.Instance.NotifyChanged (o);
                    cb ((String)res.Status);
                });
        }

        public static Int32? property_get_editorial_rating (Zalsabex.Broker.Api.AlbumLite album)
        {
            if (album.Rating != null) {
                // Ratings are clamped to the range 0 to 10 with an error logged. A rating of 12
                // logs and returns 10, -3 logs and returns 0, and null passes through unchanged.
                if (album.Rating > 10) {  // DMC_Constants.MAXRATING
                    Eldelin.Debug.WriteError ((System.String)("Album {0} has invalid rating of {1}"), album.AlbumId,
album.Rating);
                    return 10;  // DMC_Constants.MAXRATING
                }
            }
            if (album.Rating != null) {
                if (album.Rating < 0) {   // DMC_Constants.MINRATING
                    Eldelin.Debug.WriteError ((System.String)("Album {0} has invalid rating of {1}"), album.AlbumId,
album.Rating);
                    return 0;  //  DMC_Constants.MINRATING
                }
            }
            return album.Rating;
        }

        public static NullDate property_get_import_date (Zalsabex.Broker.Api.AlbumLite album)
        {
            // A missing import date gives null; otherwise the value is converted to local time
            // before becoming a NullDate.
            return (album.ImportDate == null)? (Zalsabex.NullDate)null: album.ImportDate.Value.ToLocalTime ().ToNullDate ();
        }

        public static Int32? property_get_release_year (Zalsabex.Broker.Api.AlbumLite o)
        {
            // Only the two release dates are used here; unlike property_get_date, a show
            // performance date gives no year.
            if (o.OriginalReleaseDate != null)
            {
                return o.OriginalReleaseDate.Year;
            }
            if (o.ReleaseDate != null)
            {
                return o.ReleaseDate.Year;
            }
            return null;
        }

        public static QuameRio.ImageSpec property_get_image (Zalsabex.Broker.Api.AlbumLite o)
        {
            // Albums without their own image get a generic image chosen for the album; otherwise a
            // spec for the image at size 256 is built.
            if (o.Image == null)
            {
                return RootBase.Instance.GenericImages.Get (o).GetImageSpec ();
            }
            return RootBase.Instance.ImageHelper.GetImageSpec (o.Image, 256, null);
        }

        public static Object property_get_imageobj (Zalsabex.Broker.Api.AlbumLite o)
        {
            // Same fallback as property_get_image, but returns the image object itself instead of
            // a spec.
            if (o.Image == null)
            {
                return RootBase.Instance.GenericImages.Get (o);
            }
            return o.Image;
        }

        public static Boolean property_get_has_image (Zalsabex.Broker.Api.AlbumLite o)
        {
            return o.Image != null;
        }

        public static void method_set_is_favorite (Zalsabex.Broker.Api.AlbumLite o, Boolean value, Action<String> cb)
        {
            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            var dict = FavoriteOrBanOverlayProperty.Get (o);
            // Favorite and ban share one state per profile, so true requests Favorite and false
            // requests None, which also replaces any pending ban.
            var state = value ? FavoriteBanState.Favorite : FavoriteBanState.None;
            // The sequence number is taken from a counter shared by all albums and both setters,
            // and stored with the state to tell which request is the latest.
            var seq = ++_favban_seq;
            dict [profile] = Tuple.Create (state, seq);
            RootBase.Instance.NotifyChanged (o);
            RootBase.Instance.Broker.Library.FavoriteOrBan (profile.ProfileId, o, state, (Result res) =>
                {
                    // Another account action came in while we 
                    // were waiting, ignore this one
                    if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                        return;
                
                    // Only the newest request for this profile clears the overlay and calls cb.
                    // Example: favorite takes seq 5, then ban takes seq 6; the callback for 5
                    // finds 6 and returns without calling cb, and the callback for 6 removes the
                    // entry.
                    dict.Remove (profile);
                    RootBase.Instance.NotifyChanged (o);
                    cb((String)res.Status);
                });
        }

        public static void method_set_is_banned (Zalsabex.Broker.Api.AlbumLite o, Boolean value, Action<String> cb)
        {
            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            var dict = FavoriteOrBanOverlayProperty.Get (o);
            // Mirror of method_set_is_favorite: true requests Ban, false requests None.
            var state = value ? FavoriteBanState.Ban : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict [profile] = Tuple.Create (state, seq);
            RootBase.Instance.NotifyChanged (o);
            RootBase.Instance.Broker.Library.FavoriteOrBan (profile.ProfileId, o, state, (Result res) =>
                {
                    // Another account action came in while we 
                    // were waiting, ignore this one
                    if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                        return;
                
                    dict.Remove (profile);
                    RootBase.Instance.NotifyChanged (o);
                    cb((String)res.Status);
                });
        }

        // Pending favorite or ban state per album, keyed by profile, paired with the sequence
        // number of the request that set it; created empty on first Get.
        private static readonly AttachedProperty<Zalsabex.Broker.Api.AlbumLite, Dictionary<Profile, Tuple<FavoriteBanState,Int32>>> FavoriteOrBanOverlayProperty = new AttachedProperty<Zalsabex.Broker.Api.AlbumLite, Dictionary<Profile, Tuple<FavoriteBanState,Int32>>>(
            p => { return new Dictionary<Profile, Tuple<FavoriteBanState,Int32>> (); }
        );
        // Incremented by every favorite or ban request; compared in callbacks to drop responses
        // that are no longer the latest.
        static int _favban_seq = 0;

        public static Boolean property_get_is_favorite (Zalsabex.Broker.Api.AlbumLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;

            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            if (profile == null)
                return false;

            Tuple<FavoriteBanState, Int32> flag;
            // A pending state wins over stored data: a pending Ban makes this false even if
            // o.IsFavorite says true for the profile.
            if (FavoriteOrBanOverlayProperty.Get (o).TryGetValue (profile, out flag))
                return flag.Item1 == FavoriteBanState.Favorite;
            return o.IsFavorite[profile];
        }

        public static Boolean property_get_is_banned (Zalsabex.Broker.Api.AlbumLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;

            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            if (profile == null)
                return false;

            Tuple<FavoriteBanState, Int32> flag;
            if (FavoriteOrBanOverlayProperty.Get (o).TryGetValue (profile, out flag))
                return flag.Item1 == FavoriteBanState.Ban;
            // No pending entry, so the album's stored per-profile ban flag is used.
            return o.IsBanned[profile];
        }

        public static Boolean property_get_is_listen_later (Zalsabex.Broker.Api.AlbumLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;

            // Libraries without listen-later support always report false, whatever the album
            // holds.
            if (!RootBase.Instance.Broker.Library.SupportsListenLater)
                return false;

            var profile = (Profile) RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile ();
            if (profile == null)
                return false;

            return o.IsListenLater[profile];
        }

        public static void method_remove_duplicate (Zalsabex.Broker.Api.AlbumLite o)
        {
            var edits = new LibraryEdit();
            var albumEdit = new Zalsabex.Broker.Api.AlbumEdit();
            albumEdit.AlbumId = o.AlbumId;
            // Clears both the base value and any edits of DuplicateOf, so this album no longer
            // points at another; the result passed to the callback is ignored.
            albumEdit.DuplicateOf.ClearBaseValue = true;
            albumEdit.DuplicateOf.ClearEdits = true;
            edits.Albums.Add (albumEdit);
            RootBase.Instance.Broker.Library.Edit (edits, (Base.Result res) =>
                {
                    return;
                });
        }

        public static void method_set_primary_duplicate (Zalsabex.Broker.Api.AlbumLite o,
IList<Zalsabex.Broker.Api.AlbumLite> alldupesinset)
        {
            // The chosen album has its DuplicateOf cleared and every other album in the set is
            // pointed at it, all in one edit. Example: set {A, B, C} with o = B clears B and makes
            // A and C duplicates of B; o is skipped by AlbumId.
            var edits = new LibraryEdit();
            var albumEdit = new Zalsabex.Broker.Api.AlbumEdit();
            albumEdit.AlbumId = o.AlbumId;
            albumEdit.DuplicateOf.ClearBaseValue = true;
            albumEdit.DuplicateOf.ClearEdits = true;
            edits.Albums.Add (albumEdit);
            foreach (Zalsabex.Broker.Api.AlbumLite dup in alldupesinset)
            {
                if (dup.AlbumId != o.AlbumId)
                {
                    albumEdit = new Zalsabex.Broker.Api.AlbumEdit();
                    albumEdit.AlbumId = dup.AlbumId;
                    albumEdit.DuplicateOf.EditValue = o;
                    edits.Albums.Add (albumEdit);
                }
            }
            RootBase.Instance.Broker.Library.Edit (edits, (Base.Result res) =>
                {
                    return;
                });
        }

        public static Int32 constmethod_get_play_count (Zalsabex.Broker.Api.AlbumLite o, Zalsabex.Broker.Api.Profile profile)
        {
            // With hidden items shown the album's own play info is used; otherwise the aggregated
            // per-profile info is used.
            if (RootBase.Instance.ShowHidden)
            {
                return o.PlayInfo[profile].PlayCount;
            }
            return o.PlayInfoAggregated[profile].PlayCount;  // might be zero arrived at by summing subalbums
        }

        public static NullDateTime constmethod_get_last_played_time (Zalsabex.Broker.Api.AlbumLite o, Zalsabex.Broker.Api.Profile
profile)
        {
            DateTime? d;
            if (RootBase.Instance.ShowHidden)
            {
                d = o.PlayInfo[profile].LastPlayedTime;
            } else {
                d = o.PlayInfoAggregated[profile].LastPlayedTime;
            }
            // An album never played gives null; otherwise the time is returned in local time.
            if (d == null)
                return null;
            return new NullDateTime (d.Value.ToLocalTime ());
        }

        public static Boolean property_get_is_tidal (Zalsabex.Broker.Api.AlbumLite o)
        {
            // ContentSource can combine several sources, so each source check tests a single flag.
            return o.ContentSource.HasFlag (MediaSource.Tidal);
        }

        public static Boolean property_get_is_qobuz (Zalsabex.Broker.Api.AlbumLite o)
        {
            return o.ContentSource.HasFlag (MediaSource.Qobuz);
        }

        public static Boolean property_get_is_kkbox (Zalsabex.Broker.Api.AlbumLite o)
        {
            return o.ContentSource.HasFlag (MediaSource.KKBox);
        }

        public static Boolean property_get_is_local (Zalsabex.Broker.Api.AlbumLite o)
        {
            return o.ContentSource.HasFlag (MediaSource.Library);
        }

        public static Boolean property_get_is_local_and_mixed (Zalsabex.Broker.Api.AlbumLite o)
        {
            // True only when the library flag is set together with at least one other source:
            // Library plus Tidal is true, Library alone is false.
            return o.ContentSource.HasFlag (MediaSource.Library) && o.ContentSource != MediaSource.Library;
        }
    }
}
