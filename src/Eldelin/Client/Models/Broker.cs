/*
 * Adds extra properties and methods to album records and to their version lists, as static methods
 * that each take the album as their first argument. The attributes on each class pair a snake_case
 * name with an existing property of the record. Per-profile rating and favorite/ban values are
 * read through overlay dictionaries attached to each album. The setters write the overlay, raise a
 * change notification and then send a library request; the request's callback removes the overlay
 * and notifies again, so readers show the new value at once and fall back to the stored value
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;
using Meltelio.Helpers;
using Meltelio.Helpers.Platform;
using Eldelin.Platform;
using CalriRio.Platform;
using Zalsabex;

// ReSharper disable CheckNamespace
namespace Eldelin.Client.Models {
// ReSharper restore CheckNamespace       

    [Zendazo.Extension(typeof(AlbumLite))]
    [Zendazo.ExposeProperty("content_source",             "ContentSource")]
    [Zendazo.ExposeProperty("raw_title",                  "Title")]
    [Zendazo.ExposeProperty("sort_key",                   "SortKey")]
    [Zendazo.ExposeProperty("main_performers",            "MainPerformers")]
    [Zendazo.ExposeProperty("original_release_date",      "OriginalReleaseDate")]
    [Zendazo.ExposeProperty("recording_start_date",       "RecordingStartDate")]
    [Zendazo.ExposeProperty("recording_end_date",         "RecordingEndDate")]
    [Zendazo.ExposeProperty("release_date",               "ReleaseDate")]
    [Zendazo.ExposeProperty("raw_import_date",            "ImportDate")]
    [Zendazo.ExposeProperty("is_pick",                    "IsPick")]
    [Zendazo.ExposeProperty("contains_explicit_content",  "ContainsExplicitContent")]
    [Zendazo.ExposeProperty("max_media_number",           "MaxMediaNumber")]
    [Zendazo.ExposeProperty("media_count",                "MediaCount")]
    [Zendazo.ExposeProperty("is_export_supported",        "IsExportSupported")]
    [Zendazo.ExposeProperty("type",                       "Type")]
    [Zendazo.ExposeProperty("labels",                     "Labels")]
    [Zendazo.ExposeProperty("tags",                       "Tags")]
    [Zendazo.ExposeProperty("is_duplicate",               "IsDuplicate")]
    [Zendazo.ExposeProperty("is_live",                    "IsLive")]
    [Zendazo.ExposeProperty("is_bootleg",                 "IsBootleg")]
    [Zendazo.ExposeProperty("is_compilation",             "IsCompilation")]
    [Zendazo.ExposeProperty("version",                    "Version")]
    [Zendazo.ExposeProperty("album_format",               "AlbumFormat")]
    [Zendazo.ExposeProperty("genres",                     "Genres")]
    [Zendazo.ExposeProperty("genreobjects",               "GenreObjects")]
    [Zendazo.ExposeProperty("performed_by_sort_key",      "PerformedBySortKey")]
    [Zendazo.ExposeProperty("loudness_range",             "LoudnessRange")]
    [Zendazo.ExposeProperty("library_album_id",           "LibraryAlbumId")]
    [Zendazo.ExposeProperty("popularity",                 "Popularity")]
    [Zendazo.ExposeProperty("is_various_artists",         "IsVariousArtists")]
    [Zendazo.ExposeProperty("is_identified",              "IsIdentified")]
    [Zendazo.ExposeProperty("show_venue_name",            "ShowVenueName")]
    [Zendazo.ExposeProperty("show_venue_city",            "ShowVenueCity")]
    [Zendazo.ExposeProperty("show_venue_state",           "ShowVenueState")]
    [Zendazo.ExposeProperty("show_venue_country",         "ShowVenueCountry")]
    [Zendazo.ExposeProperty("show_performance_date",      "ShowPerformanceDate")]
    [Zendazo.ExposeProperty("show_notes",                 "ShowNotes")]
    public static class brooexposure_BROKERAlbumLite {
        // Per-album dictionary keyed by profile, created empty by the factory on first Get. Any
        // entry, even one whose value is null, means a rating set is still in flight, and it
        // overrides the stored ProfileRating.
        static AttachedProperty<AlbumLite, Dictionary<Profile, int?>> RatingOverlayProperty =
            new AttachedProperty<AlbumLite, Dictionary<Profile, int?>>((p) => new Dictionary<Profile, int?>());

        // Counter shared by the favorite and ban setters across every album. Each call takes the
        // next value so that its callback can tell whether it is still the latest request for that
        // profile.
        static int _favban_seq = 0;
        // One entry per profile holds the pending state and its sequence number. Favorite and ban
        // share the entry, so the latest call of either kind wins: after Favorite and then Ban,
        // is_favorite reads false and is_banned reads true until the callback runs.
        static AttachedProperty<AlbumLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty =
            new AttachedProperty<AlbumLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>>(
                (p) => new Dictionary<Profile, Tuple<FavoriteBanState, int>>());

        // An album counts as a show by its type or by having any performance date, whatever its
        // type says.
        public static bool property_get_is_show(AlbumLite album) {
            return album.Type == AlbumType.Show || album.ShowPerformanceDate != null;
        }

        public static string property_get_title(AlbumLite album) {
            return RootBase.Instance.Localization.GetLocalizedAlbumTitle(album);
        }		

        public static string property_get_filter_key(AlbumLite a) {
            return RootBase.Instance.Localization.GetAlbumFilterKey(a);
        }

        public static string property_get_performedby_filter_key(AlbumLite a) {
            return RootBase.Instance.Localization.GetAlbumPerformedByFilterKey(a);
        }

        public static string property_get_smart_split_title(AlbumLite album) {
            return SmartSplitHelper.Split(RootBase.Instance.Localization.GetLocalizedAlbumTitle(album), SmartSplitFlavor.AlbumTitle);
        }

        public static bool property_get_is_classical(AlbumLite albumlite) {
        	return albumlite.Genres.Contains("Classical");
        }
        
        // True when either genre is listed; both are checked separately.
        public static bool property_get_is_jazz_or_vocal(AlbumLite albumlite) {
        	return albumlite.Genres.Contains("Jazz")||albumlite.Genres.Contains("Vocal");
        }
        
        // A missing format gives null instead of being passed on to the compact-string helper.
        public static string property_get_compact_format(AlbumLite albumlite) {
            if (albumlite.AlbumFormat == null) {
                return null;
            }

            return brooexposure_BROKERAlbumFormat.property_get_compact_string(albumlite.AlbumFormat);
        }

        public static string property_get_performed_by_links(AlbumLite albumlite) {
            return RootBase.Instance.Localization.GetLocalizedAlbumArtist(albumlite);
        }

        // Uses the same localized artist string as the links variant, with RemoveLinks applied.
        public static string property_get_performed_by(AlbumLite albumlite) {
            return RootBase.Instance.Localization.GetLocalizedAlbumArtist(albumlite).RemoveLinks();
        }
        
		// Precedence is original release, then release, then performance date. An album with only
		// a 2001 release date and a 1999 performance date returns the 2001 date.
		public static NullDate property_get_date(AlbumLite o) {
			if (o.OriginalReleaseDate != null) {
				return o.OriginalReleaseDate;
			}

			if (o.ReleaseDate != null) {
				return o.ReleaseDate;
			}

			if (o.ShowPerformanceDate != null) {
				return o.ShowPerformanceDate;
			}

			return null;
		}

        // The profile rating wins whenever it is non-null, otherwise the clamped editorial rating
        // is used. A pending overlay of null, for example while a rating is being cleared, falls
        // through to the editorial rating.
        public static int? property_get_rating(AlbumLite o) {
            var profileRating = property_get_profile_rating(o);
            if (profileRating != null) {
                return profileRating;
            }
            return property_get_editorial_rating(o);
        }

        // Returns null when the album has no ProfileRating data, there is no broker, or there is
        // no current profile. The overlay is checked before the stored value so that a pending set
        // shows immediately.
        public static int? property_get_profile_rating(AlbumLite o) {
            if (o.ProfileRating == null) {
                return null;
            }
            
            if (RootBase.Instance.Broker != null) {
                var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
                if (profile != null) {
                    int? rating;
                    if (RatingOverlayProperty.Get(o).TryGetValue(profile, out rating)) {
                        return rating;
                    }

                    return o.ProfileRating[profile];
                }
            }
            
            return null;
        }

        // Assumes a broker and a current profile exist, since neither is checked for null. The
        // callback removes the overlay whatever the result status is, so the view goes back to the
        // stored rating, and it passes the status string to cb.
        public static void method_set_profile_rating(AlbumLite o, int? value, Action<string> cb) {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = RatingOverlayProperty.Get(o);
            dict[profile] = value;
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.SetProfileRating(profile.ProfileId, o, value, delegate(Base.Result res) {
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // Clamps the editorial rating to 0..10 and logs any value outside that range. For example,
        // 12 becomes 10, -3 becomes 0, and null stays null.
        public static int? property_get_editorial_rating(AlbumLite album) {
            if (album.Rating != null) {
                if (album.Rating > 10) {
                    Eldelin.Debug.WriteError("Album {0} has invalid rating of {1}", album.AlbumId, album.Rating);
                    return 10;
                }
            }
            if (album.Rating != null) {
                if (album.Rating < 0) {
                    Eldelin.Debug.WriteError("Album {0} has invalid rating of {1}", album.AlbumId, album.Rating);
                    return 0;
                }
            }
            return album.Rating;
        }

        // The stored import time is converted to local time before it becomes a NullDate. A
        // missing value gives null.
        public static NullDate property_get_import_date(AlbumLite album) {
            if (!album.ImportDate.HasValue) {
                return null;
            }

            return album.ImportDate.Value.ToLocalTime().ToNullDate();
        }

        // Unlike the date property, this one does not fall back to the show performance date.
        public static int? property_get_release_year(AlbumLite o) {
            if (o.OriginalReleaseDate != null) {
                return o.OriginalReleaseDate.Year;
            }

            if (o.ReleaseDate != null) {
                return o.ReleaseDate.Year;
            }

            return null;
        }

        // Falls back to a generic image chosen for the album, so callers always get a spec. An
        // official image is requested with 256 passed to GetImageSpec.
        public static ImageSpec property_get_image(AlbumLite o) {
            // if we don't have an official image then use a preselected generic image so we always have something
            if (o.Image == null) {
                return RootBase.Instance.GenericImages.Get(o).GetImageSpec();
            }

            return RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 256);
        }

        // Returns the raw image object, or the generic image object itself instead of its spec.
        public static object property_get_imageobj(AlbumLite o) {
            // if we don't have an official image then use a preselected generic image so we always have something
            if (o.Image == null) {
                return RootBase.Instance.GenericImages.Get(o);
            }

            return o.Image;
        }

        public static bool property_get_has_image(AlbumLite o) {
            return o.Image != null;
        }

        // Passing false sends Clear rather than a separate unfavorite state. A callback acts only
        // if the overlay still holds its own sequence number. For example, a favorite call with
        // seq 5 followed by an unfavorite call with seq 6: callback 5 sees 6 and returns without
        // calling cb, while callback 6 removes the entry, notifies and calls cb.
        public static void method_set_is_favorite(AlbumLite o, bool value, Action<string> cb) {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Favorite : FavoriteBanState.Clear;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create<FavoriteBanState, int>(state, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, delegate(Base.Result res) {
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq) {
                    // a later click happened, so data promise from this one is no longer valid. abandon attempt.
                    return;
                }
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // Mirrors the favorite setter and shares its overlay and counter. A pending Clear makes
        // both is_favorite and is_banned read false until the request completes.
        public static void method_set_is_banned(AlbumLite o, bool value, Action<string> cb) {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Ban : FavoriteBanState.Clear;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create<FavoriteBanState, int>(state, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, delegate(Base.Result res) {
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq) {
                    // a later click happened, so data promise from this one is no longer valid. abandon attempt.
                    return;
                }
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // Returns false without a broker or a current profile. While an overlay entry exists it
        // decides the answer, otherwise the stored per-profile flag does.
        public static bool property_get_is_favorite(AlbumLite o) {
            if (RootBase.Instance.Broker == null) {
                return false;
            }
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) {
                return false;
            }
            Tuple<FavoriteBanState, int> v;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out v)) {
                return v.Item1 == FavoriteBanState.Favorite;
            }
            return o.IsFavorite[profile];
        }

        // Same lookup as is_favorite, but it compares against Ban and falls back to the stored
        // IsBanned flag.
        public static bool property_get_is_banned(AlbumLite o) {
            if (RootBase.Instance.Broker == null) {
                return false;
            }
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) {
                return false;
            }
            Tuple<FavoriteBanState, int> v;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out v)) {
                return v.Item1 == FavoriteBanState.Ban;
            }
            return o.IsBanned[profile];
        }

        // There is no overlay for this flag. It also returns false when the library reports no
        // listen-later support, before any profile lookup.
        public static bool property_get_is_listen_later(AlbumLite o) {
            if (RootBase.Instance.Broker == null) {
                return false;
            }

            if (!RootBase.Instance.Broker.Library.SupportsListenLater) {
                return false;
            }

            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) {
                return false;
            }

            return o.IsListenLater[profile];
        }

        // Clears both the base value and any edits of DuplicateOf for this one album. The result
        // of the edit request is ignored.
        public static void method_remove_duplicate(AlbumLite o)
        {
            var changes = new LibraryEdit();
            var edit = new AlbumEdit { AlbumId = o.AlbumId, };
            edit.DuplicateOf.ClearBaseValue = true;
            edit.DuplicateOf.ClearEdits = true;
            changes.Albums.Add(edit);

            RootBase.Instance.Broker.Library.Edit(
                changes,
                delegate(Result res) {}
                );
        }

        // Builds a single edit request. The chosen album's DuplicateOf is cleared and every other
        // album in the set is pointed at it. For example, with the set A, B, C and o = B: B is
        // cleared, and A and C get DuplicateOf = B. Entries with o's id are skipped, and the
        // result is ignored.
        public static void method_set_primary_duplicate(AlbumLite o, IList<AlbumLite> alldupesinset)
        {
            var changes = new LibraryEdit();
            var edit = new AlbumEdit { AlbumId = o.AlbumId, };    
            edit.DuplicateOf.ClearBaseValue = true;
            edit.DuplicateOf.ClearEdits = true;
            changes.Albums.Add(edit);

            foreach (var alb in alldupesinset) {
                if (alb.AlbumId != o.AlbumId) {
                    edit = new AlbumEdit {
                        AlbumId = alb.AlbumId,
                    };
                    edit.DuplicateOf.EditValue = o;
                    changes.Albums.Add(edit);
                }
            }

            RootBase.Instance.Broker.Library.Edit(
                changes,
                delegate(Result res) {}
                );
        }

        // ShowHidden selects PlayInfo instead of PlayInfoAggregated for the given profile.
        public static int constmethod_get_play_count(AlbumLite o, Profile profile) {
            if (RootBase.Instance.ShowHidden) {
                return o.PlayInfo[profile].PlayCount;
            }

            return o.PlayInfoAggregated[profile].PlayCount;
        }

        // Uses the same ShowHidden choice as play count. A missing time gives null, and any other
        // time is converted to local time.
        public static NullDateTime constmethod_get_last_played_time(AlbumLite o, Profile profile) {
            DateTime? t;
            if (RootBase.Instance.ShowHidden) {
                t = o.PlayInfo[profile].LastPlayedTime;
            } else {
                t = o.PlayInfoAggregated[profile].LastPlayedTime;
            }

            if (t == null)
                return null;
            return new NullDateTime(t.Value.ToLocalTime());
        }

        // HasFlag means an album combining several sources tests true for each of them.
        public static bool property_get_is_tidal(AlbumLite o) {
            return o.ContentSource.HasFlag(MediaSource.Tidal);
        }

        public static bool property_get_is_qobuz(AlbumLite o) {
            return o.ContentSource.HasFlag(MediaSource.Qobuz);
        }

        public static bool property_get_is_kkbox(AlbumLite o) {
            return o.ContentSource.HasFlag(MediaSource.KKBox);
        }

        public static bool property_get_is_local(AlbumLite o) {
            return o.ContentSource.HasFlag(MediaSource.LocalLibrary);
        }

        // True only when the local flag is set together with at least one other flag. For example,
        // LocalLibrary|Tidal gives true, while LocalLibrary alone gives false.
        public static bool property_get_is_local_and_mixed(AlbumLite o) {
            return o.ContentSource.HasFlag(MediaSource.LocalLibrary) && o.ContentSource != MediaSource.LocalLibrary;
        }
    }

    [Zendazo.Extension(typeof(AlbumLiteVersions))]
    [Zendazo.ExposeProperty("albums",                     "Albums")]
    public static class brooexposure_BROKERAlbumLiteVersions {
        /// <summary>
        /// An index outside 0..Count-1 returns null instead of throwing. For example, index 3 on a
        /// list of three versions gives null.
        /// </summary>
        public static AlbumLite subscript_get(AlbumLiteVersions alv, int i) {
            if (i < 0 || i >= alv.Albums.Count) {
                return null;
            }
            return alv.Albums[i];
        }

        /// <summary>
        /// Returns one entry per version, in list order, with repeated values kept.
        /// </summary>
        public static List<MediaSource> property_get_sources(AlbumLiteVersions alv) {
            return alv.Albums.Select(x => x.ContentSource).ToList();
        }

        /// <summary>
        /// Compares each version's Source by exact equality, so a combined flag value does not
        /// match a single flag.
        /// </summary>
        public static bool method_has_media_source_version(AlbumLiteVersions alv, MediaSource mediaSource) {
            return alv.Albums.Any(x => x.Source == mediaSource);
        }

        /// <summary>
        /// Same exact equality as above, but against ContentSource, which is the field the
        /// content-source flags above test.
        /// </summary>
        public static bool method_has_media_content_source_version(AlbumLiteVersions alv, MediaSource mediaSource) {
            return alv.Albums.Any(x => x.ContentSource == mediaSource);
        }
    }
}
