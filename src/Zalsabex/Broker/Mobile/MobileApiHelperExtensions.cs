/*
 * Converts broker music objects (albums, tracks, performers, works, genres, playlists, folders,
 * mixes, recents, tags) into JDictionary and JList trees for the mobile API, and parses a few API
 * strings back. Ids are written through TinySooidToApi or SooidToApi, and album and track ids
 * first pass through AlbumIdForMobile and TrackIdForMobile so library items expose their mobile
 * ids. Display names and titles are localized from the BrowseSettings language list through
 * GetLocalizedTextForMobile, and sort and filter keys share one SortEnv that GetSortEnv caches on
 * the Context. ToApiMetadataObjects walks mixed result objects and records each performer, album,
 * track or work id in cx.SentMetadataObjects, so an object whose id is already recorded there is
 * not sent again. ToMessagePack turns finished JSON trees into plain dictionaries and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using LibraryAlbum = Zalsabex.Broker.Music.LibraryAlbum;
using LibraryAlbumDetails = Zalsabex.Broker.Music.LibraryAlbumDetails;
using LibraryTrack = Zalsabex.Broker.Music.LibraryTrack;
using LibraryTrackDetails = Zalsabex.Broker.Music.LibraryTrackDetails;
using Zalsabex;
using Eldelin.Broker.Mobile;
using CreditSummary = Zalsabex.Client.Models.CreditSummary;

namespace Zalsabex.Broker.Mobile
{
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    using DocumentFormat = Zalsabex.Broker.Api.DocumentFormat;
    using Mix = Zalsabex.Broker.Api.Mix;
    using MixItem = Zalsabex.Broker.Api.MixItem;
    using Playlist = Zalsabex.Broker.Api.Playlist;
    using PlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
    using AuxFileImageProperties = Zalsabex.Broker.Api.AuxFileImageProperties;
    using AuxFileDocumentProperties = Zalsabex.Broker.Api.AuxFileDocumentProperties;
    internal static class MobileApiHelperExtensions
    {
        /// <summary>
        /// Receives the warning for an unrecognized content source in both GetLocationId overloads,
        /// and the exception when SortGenreJDicts cannot resolve a culture.
        /// </summary>
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger(
            "mobile/helpers", "roonmobiledebug");

        /// <summary>
        /// Genre names that make isComposerRelevant true in TrackLiteToApi and AlbumLiteToApi when
        /// any of them is found by exact string match in the album's Genres.
        /// </summary>
        static readonly string[] _composerrelevantgenres = new string[] {
            "Classical", "Jazz", "Vocal"
        };

        #region Json Serialization

        /// <summary>
        /// A null date yields null, so callers still add the JSON key with a null value instead of
        /// omitting it.
        /// </summary>
        public static string NullDateToApi(this Zalsabex.NullDate date)
        {
            return date == null ? null : date.ToYYYYMMDDString();
        }

        /// <summary>
        /// A missing id maps to null; a present one uses the long overload's three-part form.
        /// </summary>
        public static string TinySooidToApi(this long? id)
        {
            return id.HasValue ? id.Value.TinySooidToApi() : null;
        }

        /// <summary>
        /// Builds three colon-separated parts: the type from TinySooid.GetType, the literal 9, then
        /// the whole id in decimal. For an id of 123 whose type is 7 this gives "7:9:123".
        /// TinySooidFromApi and SooidFromApi look for that middle 9 to recognize this form when
        /// parsing it back.
        /// </summary>
        public static string TinySooidToApi(this long id)
        {
            return $"{TinySooid.GetType(id)}:9:{id}";
        }

        public static string SooidToApi(this Sooid? id)
        {
            return id.HasValue ? id.Value.SooidToApi() : null;
        }

        /// <summary>
        /// The ToString form written here is what SooidFromApi hands whole to the Sooid constructor
        /// when the middle part is not 9.
        /// </summary>
        public static string SooidToApi(this Sooid id)
        {
            return id.ToString();
        }

        /// <summary>
        /// Only strings with exactly three colon-separated parts are accepted; any other count
        /// throws FormatException, and a null id fails at Split. A middle part of 9 marks the tiny
        /// form, whose third part is parsed as a long and expanded with TinySooid.Get, so "7:9:123"
        /// yields TinySooid.Get(123). Any other middle part means a full Sooid string, which is
        /// passed unchanged to the Sooid constructor.
        /// </summary>
        public static Sooid SooidFromApi(this string id)
        {
            var p = id.Split(':');
            if (p.Length != 3)
            {
                throw new FormatException("invalid API tinysooid: " + id);
            }
            if (p[1] == "9")
            {
                return TinySooid.Get(Base.Utils.ParseLong(p[2]));
            }
            return new Sooid(id);
        }

        /// <summary>
        /// Mirror of SooidFromApi that returns the long form. For the tiny form the third part is
        /// returned directly ("7:9:123" gives 123) and the first part is not checked. Any other
        /// three-part string is parsed as a full Sooid and reduced with TinySooid.Get.
        /// </summary>
        public static long TinySooidFromApi(this string id)
        {
            var p = id.Split(':');
            if (p.Length != 3)
            {
                throw new FormatException("invalid API tinysooid: " + id);
            }
            if (p[1] == "9")
            {
                return Base.Utils.ParseLong(p[2]);
            }
            return TinySooid.Get(new Sooid(id));
        }

        /// <summary>
        /// Link targets in the biography text are parsed as long ids and rewritten by
        /// TransformLinks into tiny API id strings, so links point at objects the client can open.
        /// A null biography gives null.
        /// </summary>
        public static JDictionary BiographyToApi(this Biography biography)
        {
            if (biography == null)
            {
                return null;
            }
            var ret = new JDictionary();
            ret.Add("text", LibraryUtils.TransformLinks(biography.Text,
                                                        link => TinySooidToApi(Base.Utils.ParseLong(link))));
            ret.Add("author", biography.Author);

            return ret;
        }

        /// <summary>
        /// Returns null for null input; otherwise the text, its source, language, author and source
        /// URL, plus a title derived from that URL.
        /// </summary>
        public static JDictionary LocalizedDescriptionTextToApi(this LocalizedDescriptionText ldt)
        {
            if (ldt == null)
            {
                return null;
            }

            // Text from the "Wikipedia" source is treated as Markdown and only the first element
            // of the tuple from TransformMarkdownLinks is kept; any other source uses the plain
            // TransformLinks rewrite. In both cases link targets become tiny API ids.
            var text = ldt.Source == "Wikipedia" ? LibraryUtils.TransformMarkdownLinks(ldt.Text, link => TinySooidToApi(Base.Utils.ParseLong(link))).Item1 : LibraryUtils.TransformLinks(ldt.Text, link => TinySooidToApi(Base.Utils.ParseLong(link)));

            var ret = new JDictionary();
            ret.Add("text", text);
            ret.Add("source", ldt.Source);
            ret.Add("language", ldt.Language);
            ret.Add("author", ldt.Author);
            ret.Add("sourceUrl", ldt.SourceUrl);
            // The title is the last path segment of SourceUrl, with underscores turned into spaces
            // and then URL-decoded; a URL ending in "/Blue_Train" gives "Blue Train". A null or
            // empty SourceUrl gives a null title.
            ret.Add("sourceTitle", String.IsNullOrEmpty(ldt.SourceUrl) ? null : UrlEncoding.Decode(ldt.SourceUrl.Substring(ldt.SourceUrl.LastIndexOf('/') + 1).Replace("_", " ")));
            return ret;
        }

        /// <summary>
        /// Same shape as BiographyToApi: links are rewritten to tiny API ids, and null input gives
        /// null.
        /// </summary>
        public static JDictionary DescriptionToApi(this Description description)
        {
            if (description == null)
            {
                return null;
            }
            var ret = new JDictionary();
            ret.Add("text", LibraryUtils.TransformLinks(description.Text,
                                                        link => TinySooidToApi(Base.Utils.ParseLong(link))));
            ret.Add("author", description.Author);

            return ret;
        }

        /// <summary>
        /// Preview form: links are removed with StripLinks instead of rewritten, and the result is
        /// cut to its first 1000 characters. A 2500-character review sends 1000 characters; a
        /// 300-character one is sent whole.
        /// </summary>
        public static JDictionary ReviewPreviewToApi(this Review review)
        {
            if (review == null)
            {
                return null;
            }
            var strippedText = LibraryUtils.StripLinks(review.Text);
            var ret = new JDictionary();
            ret.Add("text", strippedText.Substring(0, Math.Min(strippedText.Length, 1000)));
            ret.Add("author", review.Author);

            return ret;
        }

        /// <summary>
        /// Full form for review pages: the whole text with link targets rewritten to tiny API ids,
        /// unlike the truncated, link-free ReviewPreviewToApi.
        /// </summary>
        public static JDictionary ReviewToApi(this Review review)
        {
            if (review == null)
            {
                return null;
            }
            var ret = new JDictionary();
            ret.Add("text", LibraryUtils.TransformLinks(review.Text,
                                                        link => TinySooidToApi(Base.Utils.ParseLong(link))));
            ret.Add("author", review.Author);

            return ret;
        }

        public static string ImageToApi(this Api.Image image)
        {
            if (image == null || image.Url == null)
            {
                return null;
            }

            return image.DefaultAspect != null
                ? image.Url.Replace("broker:///", "api:").Replace("__ZALSABEX_IMAGE_SIZE__", "__ZALSABEX_IMAGE_SIZE_ASPECT__")
                : image.Url.Replace("broker:///", "api:");
        }

        /// <summary>
        /// Each role list is sent twice: as raw strings, and as RoleStringToApi objects that may
        /// carry a localized name for language. Track ids pass through TrackIdForMobile, so library
        /// tracks report their service track id. creditsummary and its Performer must be non-null.
        /// </summary>
        public static JDictionary CreditSummaryToApi(this CreditSummary creditsummary, string language)
        {
            var loc = LocalizationDict.Instance;

            var ret = new JDictionary();
            ret.Add("artistId", TinySooidToApi(creditsummary.Performer.PerformerId));
            ret.Add("types", creditsummary.Types.Select(x => x.ToString()).AsJList());
            ret.Add("roles", creditsummary.Roles.AsJList());
            ret.Add("productionRoles", creditsummary.ProductionRoles.AsJList());
            ret.Add("performanceRoles", creditsummary.PerformanceRoles.AsJList());
            ret.Add("composerRoles", creditsummary.ComposerRoles.AsJList());

            ret.Add("localizedRoles", creditsummary.Roles.Select(x => RoleStringToApi(x, language)).AsJList());
            ret.Add("localizedProductionRoles", creditsummary.ProductionRoles.Select(x => RoleStringToApi(x, language)).AsJList());
            ret.Add("localizedPerformanceRoles", creditsummary.PerformanceRoles.Select(x => RoleStringToApi(x, language)).AsJList());
            ret.Add("localizedComposerRoles", creditsummary.ComposerRoles.Select(x => RoleStringToApi(x, language)).AsJList());

            ret.Add("trackIds", creditsummary.Tracks.Select(x => TinySooidToApi(TrackIdForMobile(x))).AsJList());

            return ret;
        }

        /// <summary>
        /// name is always present. localizedName is added only when language is non-null and the
        /// lookup returns something different from role, so its absence tells the client to show
        /// name.
        /// </summary>
        public static JDictionary RoleStringToApi(this string role, string language)
        {
            var dict = new JDictionary { { "name", role } };

            if (language != null)
            {
                var localized = LocalizationDict.Instance.LookupLocalizedCreditRole(language, role);
                if (localized != role)
                {
                    dict["localizedName"] = localized;
                }
            }

            return dict;
        }

        /// <summary>
        /// Makes the plural form key used for localization lookups. A trailing z adds "es" ("Waltz"
        /// to "Waltzes"), a trailing y becomes "ies" ("Rhapsody" to "Rhapsodies"), a trailing "ss"
        /// adds "es" ("Mass" to "Masses"), and anything else adds "s" ("Sonata" to "Sonatas"). The
        /// checks are case-sensitive and run in that order. Null or empty input is returned
        /// unchanged.
        /// </summary>
        public static string PluralizeForm(string form)
        {
            if (String.IsNullOrEmpty(form))
            {
                return form;
            }

            if (form.EndsWith('z'))
            {
                return form + "es";
            }

            if (form.EndsWith('y'))
            {
                return form.Substring(0, form.Length - 1) + "ies";
            }

            if (form.EndsWith("ss", StringComparison.Ordinal))
            {
                return form + "es";
            }

            return form + "s";
        }

        /// <summary>
        /// Unlike RoleStringToApi, localizedName is set whenever language is non-null, even when
        /// the lookup returns form itself. The plural is looked up by the PluralizeForm key, so
        /// "Sonata" is looked up as "Sonatas".
        /// </summary>
        public static JDictionary FormStringToApi(this string form, string language)
        {
            var dict = new JDictionary { { "name", form } };

            if (language != null)
            {
                var loc = LocalizationDict.Instance;
                var localized = loc.LookupLocalizedForm(language, form);
                dict["localizedName"] = localized;
                var pluralized = PluralizeForm(form);
                dict["localizedNamePlural"] = loc.LookupLocalizedForm(language, pluralized);
            }

            return dict;
        }

        #endregion

        /// <summary>
        /// Separators for splitting a location's DisplayPath in LocationToFolderLocationApi; both
        /// slash kinds are accepted so either path style splits into components.
        /// </summary>
        private static readonly char[] _pathseparators = new[] { '/', '\\' };

        /// <summary>
        /// name prefers the localization picked from the settings' language list and falls back to
        /// the raw Name. nativeName is null when cx or the language list is missing. Avatar and
        /// photo go through ImageToApi, so a missing image becomes null.
        /// </summary>
        public static JDictionary PerformerLiteToApi(this PerformerLite performer, Context cx, BrowseSettings settings = null)
        {
            var ret = new JDictionary();
            ret.Add("artistId", TinySooidToApi(performer.PerformerId));
            ret.Add("source", performer.Source.ToString());
            ret.Add("name", PerformerNameForMobile(performer, cx, settings));
            ret.Add("nativeName", PerformerNativeNameForMobile(performer, cx, settings));
            ret.Add("lastFirstName", performer.LastFirstName);
            ret.Add("avatarUri", performer.Avatar.ImageToApi());
            ret.Add("photoUri", performer.Photo.ImageToApi());
            ret.Add("composerPopularity", performer.ComposerPopularity);
            ret.Add("artistPopularity", performer.PerformerPopularity);
            ret.Add("isNameOnly", performer.IsNameOnly);
            return ret;
        }

        /// <summary>
        /// Only the first image is sent, and an empty Images list gives null through FirstOrDefault
        /// and ImageToApi's null check. Composers are serialized in full with PerformerLiteToApi.
        /// instrumentation is null when Instrumentation or its Summary is null.
        /// </summary>
        public static JDictionary WorkLiteToApi(this WorkLite work, Context cx, BrowseSettings settings = null)
        {
            var ret = new JDictionary();
            ret.Add("compositionId", TinySooidToApi(work.WorkId));
            ret.Add("source", work.Source.ToString());
            ret.Add("title", work.Title);
            ret.Add("performanceCount", work.PerformanceCount);
            ret.Add("imageUri", work.Images.FirstOrDefault().ImageToApi());
            ret.Add("composers", work.Composers.Select(x => PerformerLiteToApi(x, cx, settings)).AsJList());
            ret.Add("compositionStartDate", work.CompositionStartDate.NullDateToApi());
            ret.Add("compositionEndDate", work.CompositionEndDate.NullDateToApi());
            ret.Add("instrumentation", work.Instrumentation?.Summary?.ToDisplayString());
            return ret;
        }

        /// <summary>
        /// Builds the full track object: a nested album summary, an optional composition, filtered
        /// credits, and playback and disc fields. cx and settings drive localized names. Each sent
        /// credit reads settings.UiLanguage, so a track with such credits needs non-null settings.
        /// </summary>
        public static JDictionary TrackLiteToApi(this TrackLite track, Context cx, BrowseSettings settings = null)
        {
            // Computed once before the branches below, because playbackTrackId depends on the tiny
            // type of this mobile id.
            var serviceTrackId = TrackIdForMobile(track);
            string playbackTrackId;
            // When the mobile id's tiny type is 50, playbackTrackId uses the tiny API form; any
            // other type is expanded to a full Sooid and sent as its ToString. In the first case
            // playbackTrackId equals trackId.
            if (TinySooid.GetType(serviceTrackId) == 50)
            {
                playbackTrackId = serviceTrackId.TinySooidToApi();
            }
            else
            {
                playbackTrackId = TinySooid.Get(serviceTrackId).ToString();
            }

            var album = new JDictionary();
            // Uses AlbumIdForMobile so the id matches the one that AlbumLiteToApi and
            // ToApiMetadataObjects send for the same album.
            album.Add("albumId", AlbumIdForMobile(track.Album).TinySooidToApi());
            album.Add("title", AlbumTitleForMobile(track.Album, cx, settings));

            // withLinks is false, so the performed-by text arrives with links stripped.
            album.Add("albumArtist", AlbumPerformedByForMobile(track.Album, cx, settings, false));
            album.Add("mainArtists", track.Album.MainPerformers.Select(x => PerformerLiteToApi(x, cx, settings)).AsJList());

            album.Add("imageUri", track.Album.Image.ImageToApi());

            album.Add("releaseDate", track.Album.ReleaseDate.NullDateToApi());
            album.Add("originalReleaseDate", track.Album.OriginalReleaseDate.NullDateToApi());
            album.Add("recordingStartDate", track.Album.RecordingStartDate.NullDateToApi());
            album.Add("recordingEndDate", track.Album.RecordingEndDate.NullDateToApi());
            // isClassical requires the exact genre string "Classical"; isComposerRelevant is true
            // when any one of the composer-relevant genres is present.
            album.Add("isClassical", track.Album.Genres.Contains("Classical"));
            album.Add("isComposerRelevant", _composerrelevantgenres.Any(x => track.Album.Genres.Contains(x)));

            // showData is added only when the album has show data. Inside it, venue is null
            // without venue data, and notes becomes an empty list instead of null, so the client
            // can always iterate it.
            if (track.Album.HasShowData)
            {
                var showData = new JDictionary();
                showData.Add("performanceDate", track.Album.ShowPerformanceDate.NullDateToApi());

                var venue = track.Album.HasVenueData ? new JDictionary { { "name", track.Album.ShowVenueName }, { "city", track.Album.ShowVenueCity }, { "state", track.Album.ShowVenueState }, { "country", track.Album.ShowVenueCountry } } : null;
                showData.Add("venue", venue);

                showData.Add("notes", track.Album.ShowNotes?.AsJList() ?? new JList());

                album.Add("showData", showData);
            }

            var ret = new JDictionary();
            // Same id as serviceTrackId; the tiny API form is what ToApiMetadataObjects uses as
            // this track's key.
            ret.Add("trackId", TrackIdForMobile(track).TinySooidToApi());
            ret.Add("source", track.Source.ToString());
            ret.Add("contentSource", track.ContentSource.ToString());
            ret.Add("title", track.Title);
            ret.Add("album", album);
            // composition is null for a track without a Performance. Otherwise the work's id,
            // title and dates are sent, with a lighter composer form: id, raw name, avatar and
            // photo, without localization.
            ret.Add("composition", track.Performance == null
                       ? null
                       : new JDictionary { { "compositionId", track.Performance.Work.WorkId.TinySooidToApi() }, { "title", track.Performance.Work.Title }, { "compositionStartDate", track.Performance.Work.CompositionStartDate.NullDateToApi() }, { "compositionEndDate", track.Performance.Work.CompositionEndDate.NullDateToApi() }, { "composers", track.Performance.Work.Composers.Select(x => {
                         var ret = new JDictionary();
                         ret.Add("artistId", TinySooidToApi(x.PerformerId));
                         ret.Add("name", x.Name);
                         ret.Add("avatarUri", x.Avatar.ImageToApi());
                         ret.Add("photoUri", x.Photo.ImageToApi());
                         return ret;
                     }).AsJList() } });
            ret.Add("lengthSeconds", track.LengthSeconds);
            // Only production, engineer and performer credits are sent; every other credit type is
            // left out of the list.
            ret.Add("credits", track.Credits.Where(x => x.Type == CreditType.Production ||
                                                      x.Type == CreditType.Engineer ||
                                                      x.Type == CreditType.Engineer ||
                                                      x.Type == CreditType.Performer).Select(x =>
            {
                var credit = new JDictionary();

                // The artist uses PerformerNameForMobile, so credit names follow the same
                // localization as PerformerLiteToApi.
                credit.Add("artist", new JDictionary
                {
                    {"artistId", x.Performer.PerformerId.TinySooidToApi()},
                    {"name", x.Performer.PerformerNameForMobile(cx, settings)},
                    {"avatarUri", x.Performer.Avatar.ImageToApi()},
                    {"photoUri", x.Performer.Photo.ImageToApi()}
                });

                credit.Add("role", x.Role);
                credit.Add("localizedRole", x.Role.RoleStringToApi(settings.UiLanguage));
                credit.Add("type", x.Type.ToString());
                return credit;
            }).AsJList());
            ret.Add("hasLyrics", track.HasLyrics);
            ret.Add("hasLRC", track.HasLRC);
            ret.Add("isPick", track.IsPick);
            ret.Add("isLive", track.IsLive);
            ret.Add("containsExplicitContent", track.ContainsExplicitContent);
            // The cast with ?. sends null for performanceId when the track has no performance.
            ret.Add("performanceId", ((PerformanceBase)track.Performance)?.PerformanceId.TinySooidToApi());
            ret.Add("performanceStartDate", track.PerformanceStartDate.NullDateToApi());
            ret.Add("performanceEndDate", track.PerformanceEndDate.NullDateToApi());
            ret.Add("performanceLocation", track.PerformanceLocation);
            ret.Add("isDownloadSupported", track.IsDownloadSupported);
            ret.Add("playbackTrackId", playbackTrackId);
            // Unlike AlbumLiteToApi, which always sends true, this reports the track's own
            // IsPlayable.
            ret.Add("isAvailableForPlayback", track.IsPlayable);
            ret.Add("locationId", track.GetLocationId());
            ret.Add("trackNumber", track.TrackNumber);
            ret.Add("mediaNumber", track.MediaNumber);
            // Non-null only on a multi-disc album whose disc for this track's MediaNumber has its
            // own image different from the album cover, as decided by DiscCoverFor.
            ret.Add("discImageUri", DiscCoverFor(track.Album?.Discs, track.Album?.Image, track.MediaNumber).ImageToApi());
            ret.Add("partName", track.PartName);

            return ret;
        }

        /// <summary>
        /// Returns the cover of the disc whose MediaNumber equals medianumber, but only when there
        /// are at least two discs and that cover is not the album image. A single-disc or null list
        /// always gives null. With discs 1 and 2 where disc 2 has an image whose ImageId differs
        /// from the album's, medianumber 2 returns that image and medianumber 1 returns null if
        /// disc 1 has no image.
        /// </summary>
        internal static Api.Image DiscCoverFor(IList<Disc> discs, Api.Image albumimage, int medianumber)
        {
            if (discs == null || discs.Count < 2) { return null; }
            var disc = discs.FirstOrDefault(d => d.MediaNumber == medianumber);
            if (disc?.Image == null) { return null; }
            return !_SameImage(disc.Image, albumimage) ? disc.Image : null;
        }

        /// <summary>
        /// If either image has an ImageId, the two count as the same only when both ids are equal,
        /// so one image with an id and one without never match. Without ids, they match only on a
        /// non-null equal Url. A null b is never the same, so a disc cover is kept when the album
        /// has no image. a must be non-null, which DiscCoverFor checks before calling.
        /// </summary>
        static bool _SameImage(Api.Image a, Api.Image b)
        {
            if (b == null) { return false; }
            if (a.ImageId.HasValue || b.ImageId.HasValue) { return a.ImageId == b.ImageId; }
            return a.Url != null && a.Url == b.Url;
        }

        /// <summary>
        /// openAlbumId is the mobile id of the openable album when one is given, and null
        /// otherwise.
        /// </summary>
        public static JDictionary DiscToApi(this Disc disc, AlbumLite openable)
        {
            var ret = new JDictionary();
            ret.Add("mediaNumber", disc.MediaNumber);
            ret.Add("title", disc.Title);
            ret.Add("year", disc.Year);
            ret.Add("releaseDate", disc.ReleaseDate.NullDateToApi());
            ret.Add("imageUri", disc.Image.ImageToApi());
            ret.Add("trackCount", disc.TrackCount);
            ret.Add("lengthSeconds", disc.LengthSeconds);
            ret.Add("openAlbumId", openable != null ? AlbumIdForMobile(openable).TinySooidToApi() : null);
            return ret;
        }

        /// <summary>
        /// Builds the album object. albumType is null for AlbumType.Unknown. importDate uses the
        /// round-trip "o" format, or null. isAvailableForPlayback is always true here, unlike
        /// tracks. main artists appear both as an id list and as full PerformerLiteToApi objects.
        /// </summary>
        public static JDictionary AlbumLiteToApi(this AlbumLite album, Context cx, BrowseSettings settings = null)
        {
            var ret = new JDictionary();

            ret.Add("albumId", AlbumIdForMobile(album).TinySooidToApi());
            ret.Add("albumType", album.Type == AlbumType.Unknown ? null : album.Type.ToString());
            ret.Add("source", album.Source.ToString());
            ret.Add("contentSource", album.ContentSource.ToString());
            ret.Add("title", AlbumTitleForMobile(album, cx, settings));
            ret.Add("version", album.Version);

            ret.Add("albumArtist", AlbumPerformedByForMobile(album, cx, settings, false));
            ret.Add("mainArtistsIds", album.MainPerformers.Select(performer => TinySooidToApi(performer.PerformerId)).AsJList());
            ret.Add("mainArtists", album.MainPerformers.Select(x => PerformerLiteToApi(x, cx, settings)).AsJList());

            ret.Add("isCompilation", album.IsCompilation);
            ret.Add("isLive", album.IsLive);
            ret.Add("isBootleg", album.IsBootleg);
            ret.Add("isPick", album.IsPick);
            ret.Add("containsExplicitContent", album.ContainsExplicitContent);
            ret.Add("originalReleaseDate", album.OriginalReleaseDate.NullDateToApi());
            ret.Add("releaseDate", album.ReleaseDate.NullDateToApi());
            ret.Add("imageUri", album.Image.ImageToApi());
            ret.Add("albumFormat", album.AlbumFormat.AlbumFormatToApi());
            ret.Add("loudnessRange", album.LoudnessRange);
            ret.Add("isDownloadSupported", album.IsDownloadSupported);
            ret.Add("importDate", album.ImportDate?.ToString("o"));
            ret.Add("isAvailableForPlayback", true);
            ret.Add("locationId", album.GetLocationId());
            ret.Add("isClassical", album.Genres.Contains("Classical"));
            ret.Add("isComposerRelevant", _composerrelevantgenres.Any(x => album.Genres.Contains(x)));
            // showData follows the same rules as in TrackLiteToApi: it is present only with show
            // data, venue is null without venue data, and notes defaults to an empty list.
            if (album?.HasShowData == true)
            {
                var showData = new JDictionary();
                showData.Add("performanceDate", album.ShowPerformanceDate.NullDateToApi());

                var venue = album.HasVenueData ? new JDictionary { { "name", album.ShowVenueName }, { "city", album.ShowVenueCity }, { "state", album.ShowVenueState }, { "country", album.ShowVenueCountry } } : null;
                showData.Add("venue", venue);

                showData.Add("notes", album.ShowNotes?.AsJList() ?? new JList());

                ret.Add("showData", showData);
            }

            return ret;
        }

        /// <summary>
        /// A library album reports the StorageBackendId of its first track, or "unknown" when it
        /// has no tracks. Any other album maps its ContentSource to the matching Locations value.
        /// An unlisted source is logged as a warning and reported as the internet location instead
        /// of failing.
        /// </summary>
        public static string GetLocationId(this AlbumLite album)
        {
            if (album is LibraryAlbum libalbum)
            {
                var tracks = libalbum.Tracks;
                if (tracks.IsEmpty)
                {
                    return "unknown";
                }
                return tracks.First.StorageBackendId.ToString();
            }
            if (album.ContentSource == MediaSource.Tidal)
            {
                return Locations.Tidal.ToString();
            }
            if (album.ContentSource == MediaSource.Qobuz)
            {
                return Locations.Qobuz.ToString();
            }
            if (album.ContentSource == MediaSource.KKBox)
            {
                return Locations.KKBox.ToString();
            }
            if (album.ContentSource == MediaSource.Zenvenex)
            {
                return Locations.Zenvenex.ToString();
            }
            Log.WriteWarning($"unexpected content source: {album.ContentSource}");
            return Locations.Internet.ToString();
        }

        /// <summary>
        /// Same mapping as the album overload, except that a library track reports its own
        /// StorageBackendId, so there is no empty case.
        /// </summary>
        public static string GetLocationId(this TrackLite track)
        {
            if (track is LibraryTrack libtrack)
            {
                return libtrack.StorageBackendId.ToString();
            }
            if (track.ContentSource == MediaSource.Tidal)
            {
                return Locations.Tidal.ToString();
            }
            if (track.ContentSource == MediaSource.Qobuz)
            {
                return Locations.Qobuz.ToString();
            }
            if (track.ContentSource == MediaSource.KKBox)
            {
                return Locations.KKBox.ToString();
            }
            if (track.ContentSource == MediaSource.Zenvenex)
            {
                return Locations.Zenvenex.ToString();
            }
            Log.WriteWarning($"unexpected content source: {track.ContentSource}");
            return Locations.Internet.ToString();
        }

        /// <summary>
        /// A null format object gives null. A null Format inside it becomes the string "Unknown",
        /// so the format key is never null. The numeric fields are passed through as they are.
        /// </summary>
        public static JDictionary AlbumFormatToApi(this AlbumFormat albumFormat)
        {
            if (albumFormat == null)
            {
                return null;
            }
            var x = new JDictionary();
            x.Add("isMixed", albumFormat.IsMixed);
            x.Add("format", albumFormat.Format?.ToString() ?? "Unknown");
            x.Add("sampleRate", albumFormat.SampleRate);
            x.Add("bitsPerSample", albumFormat.BitsPerSample);
            x.Add("channels", albumFormat.Channels);
            x.Add("mqaOriginalSampleRate", albumFormat.MQASampleRate);
            x.Add("lossyBitrate", albumFormat.LossyBitRate);
            return x;
        }

        /// <summary>
        /// The "PerformerMix" description type is renamed "ArtistMix" for the API, with its details
        /// under artistMixDescription. "GenreMix" keeps its name and sends every genre image. Any
        /// other description type throws InvalidOperationException, so only these two may reach
        /// this method.
        /// </summary>
        public static JDictionary MixToApi(this Mix mix)
        {
            var ret = new JDictionary();
            ret.Add("mixId", mix.MixId.SooidToApi());

            switch (mix.DescriptionType)
            {
                case "PerformerMix":
                    ret["descriptionType"] = "ArtistMix";
                    ret["artistMixDescription"] = new JDictionary
                        {
                            {"artistName", mix.PerformerMixDescription.PerformerName},
                            {"touchstones", mix.PerformerMixDescription.Touchstones.AsJList()},
                            {"avatarUri", mix.PerformerMixDescription.Avatar.ImageToApi()},
                            {"photoUri", mix.PerformerMixDescription.Photo.ImageToApi()}
                        };
                    break;
                case "GenreMix":
                    ret["descriptionType"] = "GenreMix";
                    ret["genreMixDescription"] = new JDictionary
                        {
                            {"genreName", mix.GenreMixDescription.GenreName},
                            {"touchstones", mix.GenreMixDescription.Touchstones.AsJList()},
                            {"imageUris", mix.GenreMixDescription.Images.Select(x => x.ImageToApi()).AsJList()}
                        };
                    break;

                default:
                    throw new InvalidOperationException("invalid mix description type: " + mix.DescriptionType);
            }

            return ret;
        }

        public static JDictionary RadioCategoryToApi(this RadioCategory category)
        {
            var ret = new JDictionary();
            ret.Add("categoryId", category.CategoryId.SooidToApi());
            ret.Add("name", category.Name);
            ret.Add("imageUri", category.Image.ImageToApi());
            ret.Add("description", category.Description);
            return ret;
        }

        /// <summary>
        /// The channel id is sent under the key stationId; RecentItemToApi embeds this same object
        /// for recent stations.
        /// </summary>
        public static JDictionary ChannelToApi(this Channel channel)
        {
            var ret = new JDictionary();
            ret.Add("stationId", channel.ChannelId.SooidToApi());
            ret.Add("name", channel.Name);
            ret.Add("isExplicit", channel.IsExplicit);
            ret.Add("hasAdvertising", channel.HasAdvertising);
            ret.Add("location", channel.Location);
            ret.Add("frequency", channel.Frequency);
            ret.Add("band", channel.Band);
            ret.Add("imageUri", channel.Image.ImageToApi());
            return ret;
        }

        /// <summary>
        /// localizedName is null when uiLanguage is null or the localization equals the plain name,
        /// as decided by GetLocalizedName.
        /// </summary>
        public static JDictionary BrowserGenreToApi(this BrowserGenre genre, string uiLanguage)
        {
            var jd = new JDictionary();
            jd.Add("name", genre.Name);
            jd.Add("localizedName", genre.GetLocalizedName(uiLanguage));
            jd.Add("imageUri", genre.Image.ImageToApi());
            return jd;
        }

        /// <summary>
        /// Null means "show Name": it is returned both for a null language and when the lookup
        /// gives back the name unchanged.
        /// </summary>
        public static string GetLocalizedName(this GenreLite genre, string language)
        {
            if (language == null)
            {
                return null;
            }

            var gname = genre.Name;
            var localizedname = LocalizationDict.Instance.LookupLocalizedGenre(language, gname);
            return localizedname == gname ? null : localizedname;
        }

        /// <summary>
        /// Null for a top-level genre; otherwise the parent's name localized by the same rules.
        /// </summary>
        public static string GetLocalizedParentName(this GenreLite genre, string language)
        {
            var parent = genre.Parent;
            return parent == null ? null : parent.GetLocalizedName(language);
        }

        /// <summary>
        /// localizedName is added only for default genres, and only when the lookup differs from
        /// the name. With addParentGenre the parent chain is serialized recursively, each level
        /// receiving the same imageUri, and the topmost level gets a null parentGenre. imageUri is
        /// added only when it is non-empty.
        /// </summary>
        public static JDictionary GenreToApi(this GenreLite genre, string language, string imageUri = null, bool addParentGenre = false)
        {
            var gname = genre.Name;

            var dict = new JDictionary { { "name", gname } };
            if (genre.IsDefaultGenre)
            {
                var localizedName = LocalizationDict.Instance.LookupLocalizedGenre(language, genre.Name);
                if (localizedName != gname)
                {
                    dict["localizedName"] = localizedName;
                }
            }

            if (addParentGenre)
            {
                dict["parentGenre"] = genre.Parent?.GenreToApi(language, imageUri, addParentGenre);
            }

            if (!String.IsNullOrEmpty(imageUri))
            {
                dict["imageUri"] = imageUri;
            }

            return dict;
        }

        /// <summary>
        /// Supplies the genre's own image, converted by ImageToApi, as the imageUri; the parent
        /// chain is not added.
        /// </summary>
        public static JDictionary GenreToApi(this Genre genre, string language)
        {
            return ((GenreLite)genre).GenreToApi(language, genre.Image?.ImageToApi());
        }

        /// <summary>
        /// Sorts the list in place by GetGenreSortName, using the collation of the culture named by
        /// language. If the culture cannot be resolved, including a null name that makes
        /// GetCultureInfo throw, the exception is logged and the current culture is used, so
        /// sorting still happens.
        /// </summary>
        public static void SortGenreJDicts(this List<JDictionary> dict, string language)
        {
            CultureInfo sortCI;

            try
            {
                sortCI = CultureInfo.GetCultureInfo(language);
            }
            catch (Exception e)
            {
                Log.WriteException($"Exception getting culture info for language \"{language}\"", e);
                sortCI = CultureInfo.CurrentCulture;
            }

            dict.Sort((a, b) => String.Compare(GetGenreSortName(a), GetGenreSortName(b), sortCI, CompareOptions.None));
        }

        /// <summary>
        /// Prefers a non-empty string localizedName, then a string name, and otherwise returns an
        /// empty string, so dictionaries built by GenreToApi sort by the text the user sees. A
        /// dictionary with name "Classical" and localizedName "Klassik" sorts as "Klassik"; one
        /// without localizedName sorts by its name.
        /// </summary>
        internal static string GetGenreSortName(JDictionary jdict)
        {
            if (jdict.ContainsKey("localizedName"))
            {
                if (jdict["localizedName"] is string localized && !String.IsNullOrEmpty(localized))
                {
                    return localized;
                }
            }
            if (jdict.ContainsKey("name"))
            {
                if (jdict["name"] is string name)
                {
                    return name;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Any folder type without a case here maps to "custom".
        /// </summary>
        public static string PlaylistFolderTypeToApi(this PlaylistFolderType type)
        {
            switch (type)
            {
                case PlaylistFolderType.Profile:
                    return "profile";
                case PlaylistFolderType.Shared:
                    return "shared";
                case PlaylistFolderType.ITunes:
                    return "itunes";
                case PlaylistFolderType.Imported:
                    return "imported";
                case PlaylistFolderType.Tidal:
                    return "tidal";
                case PlaylistFolderType.Qobuz:
                    return "qobuz";
                case PlaylistFolderType.KKBox:
                    return "kkbox";
            }
            return "custom";
        }

        /// <summary>
        /// Types without a case here, including the app's own playlists, share the final fallback
        /// name.
        /// </summary>
        public static string PlaylistTypeToApi(this PlaylistType type)
        {
            switch (type)
            {
                case PlaylistType.ITunes:
                    return "itunes";
                case PlaylistType.Tidal:
                    return "tidal";
                case PlaylistType.Qobuz:
                    return "qobuz";
                case PlaylistType.KKBox:
                    return "kkbox";
                case PlaylistType.ZalsabexEditorial:
                    return "zalsabexEditorial";
                case PlaylistType.Smart:
                    return "smart";
            }
            return "zalsabex";
        }

        /// <summary>
        /// At most the first four images are sent, and a null Images collection is treated as
        /// empty, so imageUris is always a list.
        /// </summary>
        public static JDictionary PlaylistToApi(this Playlist playlist)
        {
            var ret = new JDictionary();
            ret.Add("playlistId", playlist.PlaylistId.SooidToApi());
            ret.Add("name", playlist.Name);
            ret.Add("type", PlaylistTypeToApi(playlist.Type));
            ret.Add("curatedBy", playlist.CuratedBy);
            ret.Add("imageUris", (playlist.Images ?? Enumerable.Empty<Api.Image>()).Take(4).Select(x => x.ImageToApi()).AsJList());
            ret.Add("coverImageUri", playlist.CoverImage.ImageToApi());
            ret.Add("isDownloadSupported", playlist.IsDownloadSupported);
            ret.Add("lengthSeconds", playlist.LengthSeconds);
            ret.Add("itemCount", playlist.ItemCount);
            return ret;
        }

        /// <summary>
        /// The Guid LocationId is sent as its string form, which ContentLocationFromApi parses
        /// back.
        /// </summary>
        public static JDictionary ContentLocationToApi(this ContentLocation location)
        {
            var ret = new JDictionary();
            ret.Add("locationId", location.LocationId.ToString());
            ret.Add("relativePath", location.RelativePath);
            return ret;
        }

        /// <summary>
        /// Expects a JDictionary holding locationId as a Guid string and relativePath. Any other
        /// object type fails at the cast with InvalidCastException, and a malformed id makes
        /// Guid.Parse throw FormatException.
        /// </summary>
        public static ContentLocation ContentLocationFromApi(this object location)
        {
            var d = (JDictionary)location;
            return new ContentLocation
            {
                LocationId = Guid.Parse(d["locationId"].ToString()),
                RelativePath = d["relativePath"].ToString()
            };
        }

        /// <summary>
        /// Builds breadcrumb pathComponents for a folder's location. For plain folders the list
        /// starts with cx.Api.Name, then the drive label, then the DisplayPath segments; other
        /// types leave out the API name. A folder whose drive title is "Music" with DisplayPath
        /// "a/b" gives [cx.Api.Name, "Music", "a", "b"].
        /// </summary>
        public static JDictionary LocationToFolderLocationApi(this Location location, Folder folder, Context cx)
        {
            // Location types without a case here are sent as "unknown"; only the "directory" value
            // gets the API name prefix below.
            var locationtype = "unknown";
            if (location.Type == LocationType.Folder)
            {
                locationtype = "directory";
            }
            else if (location.Type == LocationType.CIFSShare)
            {
                locationtype = "CIFSShare";
            }
            else if (location.Type == LocationType.DefaultMusicFolder)
            {
                locationtype = "defaultMusicFolder";
            }
            var basePaths = new List<string> { cx.Api.Name };
            var locationNamePaths = new List<string>();
            // A CIFS share labels its drive as Title, a backslash, then Subtitle. Other types use
            // Title, else Subtitle, and add no drive label when both are empty.
            if (locationtype == "CIFSShare")
            {
                locationNamePaths = new List<string> { location.Config?.Location?.Drive?.Title + "\\" + location.Config?.Location?.Drive?.Subtitle };
            }
            else if (!string.IsNullOrEmpty(location.Config?.Location?.Drive?.Title))
            {
                locationNamePaths = new List<string> { location.Config?.Location?.Drive?.Title };
            }
            else if (!string.IsNullOrEmpty(location.Config?.Location?.Drive?.Subtitle))
            {
                locationNamePaths = new List<string> { location.Config?.Location?.Drive?.Subtitle };
            }
        
        // A null Config or Location gives an empty list. RemoveEmptyEntries drops the empty pieces
        // made by leading, trailing or doubled separators.
        var folderNamePaths = location.Config?.Location?.DisplayPath.Split(_pathseparators, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();
        var pathComponents = locationtype == "directory" ? basePaths.Concat(locationNamePaths).Concat(folderNamePaths) : locationNamePaths.Concat(folderNamePaths);
            var ret = new JDictionary();
            ret.Add("name", location.DisplayName);
            ret.Add("locationId", location.LocationId.ToString());
            ret.Add("relativePath", folder.ContentLocation.RelativePath);
            ret.Add("locationType", locationtype);
            ret.Add("pathComponents", pathComponents.AsJList());
            return ret;
        }
        /// <summary>
        /// Same mapping as PlaylistTypeToApi, except that Smart has no case here and takes the
        /// default.
        /// </summary>
        public static string FolderItemTypeToApi(this PlaylistType type)
        {
            switch (type)
            {
                case PlaylistType.ITunes:
                    return "itunes";
                case PlaylistType.Tidal:
                    return "tidal";
                case PlaylistType.Qobuz:
                    return "qobuz";
                case PlaylistType.KKBox:
                    return "kkbox";
                case PlaylistType.ZalsabexEditorial:
                    return "zalsabexEditorial";
                default:
                    return "zalsabex";
            }
        }

        /// <summary>
        /// Tests the runtime type in this order; an item that is none of these types gives
        /// "unknown".
        /// </summary>
        public static string GetItemType(this FolderItem item)
        {
            if (item is TrackLite)
            {
                return "track";
            }
            if (item is Folder)
            {
                return "folder";
            }
            if (item is AuxFile)
            {
                return "auxFile";
            }
            if (item is SkippedFileFolderItem)
            {
                return "skippedFile";
            }
            return "unknown";
        }

        /// <summary>
        /// Sends the common file fields plus an item payload chosen by AsFolder, AsTrack, AsAuxFile
        /// and AsSkippedFile, in that order. An item that matches none of them throws
        /// InvalidOperationException. Folder favorite and banned flags are read for cx.Profile, and
        /// a folder without a parent sends an empty parentRelativePath.
        /// </summary>
        public static JDictionary FolderItemToApi(this FolderItem folderitem, Context cx)
        {
            var ret = new JDictionary();
            ret.Add("pathName", folderitem.PathName);
            ret.Add("fileSizeBytes", folderitem.FileSize);
            ret.Add("trackCount", folderitem.TrackCount);
            ret.Add("modificationTime", folderitem.ModificationTime?.ToString("o"));
            ret.Add("addedTime", folderitem.AddedTime?.ToString("o"));
            ret.Add("contentLocation", folderitem.ContentLocation.ContentLocationToApi());
            ret.Add("type", folderitem.GetItemType());
            if (folderitem.AsFolder(out var folder))
            {
                ret.Add("item", new JDictionary
                {
                    { "isFavorite", folder.IsFavorite[cx.Profile] },
                    { "isBanned", folder.IsBanned[cx.Profile] },
                    { "parentRelativePath", folder.Parent != null ? folder.Parent.ContentLocation.RelativePath : "" },
                    { "imageUri", folder.Image.ImageToApi() }
                });
            }
            else if (folderitem.AsTrack(out var track))
            {
                ret.Add("item", new JDictionary { { "trackId", track.TrackIdForMobile().TinySooidToApi() } });
            }
            else if (folderitem.AsAuxFile(out var aux))
            {
                // Image and document properties are each null unless the aux file has them,
                // through the ?. calls.
                ret.Add("item", new JDictionary
                {
                    {"fileKey", aux.FileKey.ToString()},
                    {"type", aux.Type},
                    {"imageProperties", aux.ImageProperties?.AuxFileImagePropertiesToApi()},
                    {"documentProperties", aux.DocumentProperties?.AuxFileDocumentPropertiesToApi()}
                });
            }
            else if (folderitem.AsSkippedFile(out var file))
            {
                ret.Add("item", new JDictionary { { "reason", file.Reason } });
            }
            else
            {
                throw new InvalidOperationException("Invalid FolderItem");
            }

            return ret;
        }

        public static JDictionary AuxFileImagePropertiesToApi(this AuxFileImageProperties p)
        {
            var ret = new JDictionary();
                ret.Add("format", p.Format.ImageFormatToApi());
            ret.Add("width", p.Width);
            ret.Add("height", p.Height);
            ret.Add("bpp", p.Bpp);
            ret.Add("type", p.Type);
            return ret;
        }

        public static JDictionary AuxFileDocumentPropertiesToApi(this AuxFileDocumentProperties p)
        {
            var ret = new JDictionary();
            ret.Add("format", p.Format.DocumentFormatToApi());
            return ret;
        }

        /// <summary>
        /// Formats without a case here are sent as "unknown".
        /// </summary>
        public static string ImageFormatToApi(this ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.Jpeg:
                    return "jpeg";
                case ImageFormat.Png:
                    return "png";
                case ImageFormat.Gif:
                    return "gif";
                case ImageFormat.Bmp:
                    return "bmp";
                case ImageFormat.Tiff:
                    return "tiff";
                case ImageFormat.Dxt1:
                    return "dxt1";
                case ImageFormat.Dxt2:
                    return "dxt2";
                case ImageFormat.Dxt3:
                    return "dxt3";
                case ImageFormat.Dxt4:
                    return "dxt4";
                case ImageFormat.Dxt5:
                    return "dxt5";
                case ImageFormat.BrooRaw:
                    return "brooRaw";
            }
            return "unknown";
        }

        /// <summary>
        /// Only Pdf has a name; every other format is sent as "unknown".
        /// </summary>
        public static string DocumentFormatToApi(this DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.Pdf:
                    return "pdf";
            }
            return "unknown";
        }

        /// <summary>
        /// Sends at most four sample images. itemCount is known only for an ExplicitTag; any other
        /// tag reports 0.
        /// </summary>
        public static JDictionary TagToApi(this Tag tag)
        {
            var ret = new JDictionary();
            ret.Add("tagId", tag.TagId.SooidToApi());
            ret.Add("name", tag.Name);
            ret.Add("imageUris", tag.SampleImages.Take(4).Select(x => x.ImageToApi()).AsJList());
            ret.Add("itemCount", (tag as ExplicitTag)?.ItemCount ?? 0);
            return ret;
        }

        public static JDictionary PlaylistItemToApi(this PlaylistItem playlistitem)
        {
            var ret = new JDictionary();
            ret.Add("playlistItemId", playlistitem.PlaylistItemId.TinySooidToApi());
            // The track id goes through TrackIdForMobile, so a playlist entry for a library track
            // carries the same id as the track object.
            ret.Add("trackId", TrackIdForMobile(playlistitem.Track).TinySooidToApi());
            return ret;
        }

        public static JDictionary MixItemToApi(this MixItem mixitem)
        {
            var ret = new JDictionary();
            // Each track entry is a small dictionary holding only its trackId; full objects are
            // sent separately through ToApiMetadataObjects.
            ret.Add("tracks", mixitem.Tracks.Select(x => TrackIdToApi(x)).AsJList());
            return ret;
        }

        /// <summary>
        /// profileId is null for the default Sooid and otherwise the Guid string. recentId prefers
        /// the stored mobile recent id and otherwise builds a Recent-typed Sooid from RecentId.
        /// Albums, tracks, artists and compositions are sent as id dictionaries, while stations,
        /// genres, tags and playlists are embedded in full.
        /// </summary>
        public static JDictionary RecentItemToApi(this RecentItem recent, string uiLanguage)
        {
            var ret = new JDictionary();
            ret.Add("profileId", recent.ProfileId == default(Sooid) ? null : recent.ProfileId.GuidData.ToString());
            ret.Add("recentId", recent.ZalsabexMobileRecentId ?? new Sooid(SooidType.Recent, recent.RecentId).ToString());
            ret.Add("time", recent.Time.ToString("o"));
            ret.Add("count", recent.Count);
            ret.Add("type", recent.Type);

            if (recent.Album != null)
            {
                ret["album"] = recent.Album.AlbumIdToApi();
            }
            // A track also writes its own album under album, replacing any album set above, so a
            // recent that holds both an album and a track reports the track's album.
            if (recent.Track != null)
            {
                ret["track"] = recent.Track.TrackIdToApi();
                ret["album"] = recent.Track.Album.AlbumIdToApi();
            }
            if (recent.Performer != null)
            {
                ret["artist"] = recent.Performer.PerformerIdToApi();
            }
            if (recent.Work != null)
            {
                ret["composition"] = recent.Work.WorkIdToApi();
            }
            if (recent.Channel != null)
            {
                ret["station"] = recent.Channel.ChannelToApi();
            }
            if (recent.Genre != null)
            {
                ret["genre"] = recent.Genre.BrowserGenreToApi(uiLanguage);
            }
            if (recent.Tag != null)
            {
                ret["tag"] = recent.Tag.TagToApi();
            }
            if (recent.Playlist != null)
            {
                ret["playlist"] = recent.Playlist.PlaylistToApi();
            }

            if (recent.Text != null)
            {
                ret["text"] = recent.Text;
            }

            return ret;
        }

        /// <summary>
        /// Exactly one key is set, chosen by the priority album, track, artist, composition, genre,
        /// tag, playlist. A result with none of them throws InvalidOperationException.
        /// </summary>
        public static JDictionary AutocompleteResultToApi(this AutocompleteResult res, string uiLanguage)
        {
            var ret = new JDictionary();

            if (res.Album != null)
            {
                ret["album"] = res.Album.AlbumIdToApi();
            }
            else if (res.Track != null)
            {
                ret["track"] = res.Track.TrackIdToApi();
            }
            else if (res.Performer != null)
            {
                ret["artist"] = res.Performer.PerformerIdToApi();
            }
            else if (res.Work != null)
            {
                ret["composition"] = res.Work.WorkIdToApi();
            }
            else if (res.Genre != null)
            {
                ret["genre"] = res.Genre.BrowserGenreToApi(uiLanguage);
            }
            else if (res.Tag != null)
            {
                ret["tag"] = res.Tag.TagToApi();
            }
            else if (res.Playlist != null)
            {
                ret["playlist"] = res.Playlist.PlaylistToApi();
            }
            else
            {
                throw new InvalidOperationException("Invalid Autocomplete Result");
            }

            return ret;
        }

        /// <summary>
        /// Groups consecutive parts by section. A part without a section is added at the top level,
        /// and each run of parts sharing a SectionId is nested under one section dictionary. Parts
        /// P1 (no section), P2 and P3 (section S), then P4 (no section) give [P1, S{P2, P3}, P4].
        /// Because only consecutive runs are grouped, a section that reappears after another is
        /// emitted twice.
        /// </summary>
        public static JDictionary WorkPartsToApi(this DataList<Part> parts)
        {
            JDictionary MakePart(Part part)
            {
                var ret = new JDictionary();
                ret.Add("sequenceNumber", part.SequenceNumber);
                ret.Add("title", part.Title);
                ret.Add("firstLine", part.FirstLine);
                ret.Add("role", part.Role);
                // Every part carries an empty parts list, so top-level parts and section entries
                // have the same shape for the client.
                ret.Add("parts", new JList());
                return ret;
            }

            var list = new JList();

            Section lastSection = null;
            JDictionary lastSectionDict = null;
            JList lastSectionList = null;

            foreach (var part in parts)
            {
                if (part.Section == null)
                {
                    // Clearing the current section makes the next sectioned part open a fresh
                    // group, even if it belongs to the section seen before this sectionless part.
                    lastSection = null;
                    lastSectionList = null;
                    lastSectionDict = null;

                    list.Add(MakePart(part));
                    continue;
                }

                // With no current section, lastSection?.SectionId is null, so any sectioned part
                // starts a new group.
                if (part.Section.SectionId != lastSection?.SectionId)
                {
                    lastSection = part.Section;
                    lastSectionList = new JList();
                    lastSectionDict = new JDictionary
                    {
                        { "sequenceNumber", part.Section.SequenceNumber },
                        { "title", part.Section.Title },
                        { "firstLine", part.Section.FirstLine },
                        { "role", part.Section.Role },
                        { "parts", lastSectionList }
                    };

                    list.Add(lastSectionDict);
                }

                // lastSectionList is never null here, because the branch above creates it whenever
                // the section changes.
                lastSectionList.Add(MakePart(part));
            }

            var ret = new JDictionary();
            ret.Add("parts", list);
            return ret;
        }

        /// <summary>
        /// Returns the SortEnv cached on cx when it exists and the cached settings compare equal
        /// with == to settings. Otherwise it builds a new one from the profile, UI language,
        /// library and ordering preferences, and replaces the cache. Every sort and filter key
        /// helper below goes through this, so one request reuses one environment.
        /// </summary>
        public static SortEnv GetSortEnv(this Context cx, BrowseSettings settings)
        {
            if (cx.CachedSortEnv != null && cx.CachedSortEnvSettings == settings)
            {
                return cx.CachedSortEnv;
            }

            var ret = new SortEnv
                {
                    ProfileId = cx.ProfileId,
                    Language = settings.UiLanguage,
                    Library = cx.State.Music.Library,
                    OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
                    OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
                    OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle,
                    LanguagePreferences = settings.LocalizationLanguages
                };
            cx.CachedSortEnv = ret;
            cx.CachedSortEnvSettings = settings;
            return ret;
        }

        /// <summary>
        /// Null means "no localization": it is returned when cx is null, no localization languages
        /// are set, or the lookup is null or empty. Otherwise LocalizationPicker chooses by the
        /// language list and its Text is returned. Callers fall back with ?? to the raw name or
        /// title.
        /// </summary>
        public static string GetLocalizedTextForMobile(LocalizedTextLookup ltl, Context cx, BrowseSettings settings)
        {
            if (cx == null || settings?.LocalizationLanguages == null || settings.LocalizationLanguages.Count == 0)
            {
                return null;
            }
            if (ltl == null || ltl.List.Count == 0)
            {
                return null;
            }
            return LocalizationPicker.PickLocalization(ltl, settings.LocalizationLanguages).Text;
        }

        public static string PerformerNameForMobile(this PerformerLite performer, Context cx, BrowseSettings settings)
        {
            return GetLocalizedTextForMobile(performer.LocalizedName, cx, settings) ?? performer.Name;
        }

        /// <summary>
        /// Returns null without cx or localization languages, the raw Name when there are no
        /// localized names, and otherwise the native localization's text, again falling back to
        /// Name.
        /// </summary>
        public static string PerformerNativeNameForMobile(this PerformerLite performer, Context cx, BrowseSettings settings)
        {
            if (cx == null || settings?.LocalizationLanguages == null || settings.LocalizationLanguages.Count == 0)
            {
                return null;
            }
            if (performer.LocalizedName == null || performer.LocalizedName.List.Count == 0)
            {
                return performer.Name;
            }
            return LocalizationPicker.GetNativeLocalization(performer.LocalizedName)?.Text ?? performer.Name;
        }

        /// <summary>
        /// Sort and filter keys cast to the sortable interface and use the SortEnv from GetSortEnv,
        /// so keys made with the same settings share the same language and ordering rules.
        /// </summary>
        public static string PerformerSortKeyForMobile(this PerformerLite performer, Context cx, BrowseSettings settings)
        {
            return ((ISortablePerformer)performer).GetPerformerSortKey(GetSortEnv(cx, settings));
        }

        public static string PerformerFilterKeyForMobile(this PerformerLite performer, Context cx, BrowseSettings settings)
        {
            return ((ISortablePerformer)performer).GetFilterKey(GetSortEnv(cx, settings));
        }

        /// <summary>
        /// This sorts with a copy of the SortEnv that may be cached on the Context, with
        /// SortAsComposer set, so later callers of GetSortEnv with the same settings are unaffected.
        /// </summary>
        public static string ComposerSortKeyForMobile(this PerformerLite performer, Context cx, BrowseSettings settings)
        {
            return ((ISortablePerformer)performer).GetComposerSortKey(GetSortEnv(cx, settings).WithSortAsComposer(true));
        }

        public static string AlbumFilterKeyForMobile(this AlbumLite album, Context cx, BrowseSettings settings)
        {
            return ((ISortableAlbum)album).GetFilterKey(GetSortEnv(cx, settings));
        }

        public static string AlbumPerformedByFilterKeyForMobile(this AlbumLite album, Context cx, BrowseSettings settings)
        {
            return ((ISortableAlbum)album).GetPerformedByFilterKey(GetSortEnv(cx, settings));
        }

        /// <summary>
        /// Falls back to the raw Title when no localized title can be picked.
        /// </summary>
        public static string AlbumTitleForMobile(this AlbumLite album, Context cx, BrowseSettings settings)
        {
            return GetLocalizedTextForMobile(album.LocalizedTitle, cx, settings) ?? album.Title;
        }

        public static string AlbumSortKeyForMobile(this AlbumLite album, Context cx, BrowseSettings settings)
        {
            return ((ISortableAlbum)album).GetLocalizedSortKey(GetSortEnv(cx, settings));
        }

        /// <summary>
        /// With a localized performed-by text, withLinks rewrites link targets to tiny API ids and
        /// unescapes "\[" and "\]" to plain brackets; without withLinks the links are stripped.
        /// With no localized text, withLinks returns the raw PerformedBy unchanged and otherwise
        /// strips its links.
        /// </summary>
        public static string AlbumPerformedByForMobile(this AlbumLite album, Context cx, BrowseSettings settings, bool withLinks)
        {
            return GetLocalizedTextForMobile(album.LocalizedPerformedBy, cx, settings) is
                { } text
                ? withLinks ? LibraryUtils.TransformLinks(text,
                                                          link => TinySooidToApi(Base.Utils.ParseLong(link))).Replace(@"\[", "[").Replace(@"\]", "]") : LibraryUtils.StripLinks(text)
                : withLinks ? album.PerformedBy : LibraryUtils.StripLinks(album.PerformedBy);
        }

        public static string AlbumPerformedBySortKeyForMobile(this AlbumLite album, Context cx, BrowseSettings settings)
        {
            return ((ISortableAlbum)album).GetPerformedBySortKey(GetSortEnv(cx, settings));
        }

        /// <summary>
        /// A LibraryAlbumDetails also resolves to its LibraryAlbum's MobileAlbumId; any other album
        /// uses its own AlbumId.
        /// </summary>
        public static long AlbumIdForMobile(this AlbumLite album)
        {
            // Albumid must not change when album gets added/removed from library, so use mobileid for library albums.
            if (album is LibraryAlbum libAlbum)
            {
                return libAlbum.MobileAlbumId;
            }
            return (album as LibraryAlbumDetails)?.LibraryAlbum.MobileAlbumId ?? album.AlbumId;
        }

        /// <summary>
        /// Library tracks and library track details report the ServiceTrackId of the library track;
        /// any other track reports TrackId. Every track serializer here and the de-duplication in
        /// ToApiMetadataObjects use this id.
        /// </summary>
        public static long TrackIdForMobile(this TrackLite track)
        {
            return ((track as LibraryTrack)?.ServiceTrackId ?? (track as LibraryTrackDetails)?.LibraryTrack.ServiceTrackId ?? track.TrackId);
        }

        /// <summary>
        /// Only the first version is sent; an empty Tracks list throws.
        /// </summary>
        public static JDictionary TrackIdToApi(this TrackLiteVersions versions)
        {
            var ret = new JDictionary();
            ret.Add("trackId", versions.Tracks[0].TrackIdForMobile().TinySooidToApi());
            return ret;
        }

        /// <summary>
        /// Only the first version is sent, through AlbumIdForMobile; an empty Albums list throws.
        /// </summary>
        public static JDictionary AlbumIdToApi(this AlbumLiteVersions versions)
        {
            var ret = new JDictionary();
            ret.Add("albumId", versions.Albums[0].AlbumIdForMobile().TinySooidToApi());
            return ret;
        }

        public static JDictionary TrackIdToApi(this TrackLite track)
        {
            var ret = new JDictionary();
            ret.Add("trackId", track.TrackIdForMobile().TinySooidToApi());
            return ret;
        }

        public static JDictionary AlbumIdToApi(this AlbumLite album)
        {
            var ret = new JDictionary();
            ret.Add("albumId", album.AlbumIdForMobile().TinySooidToApi());
            return ret;
        }

        public static JDictionary WorkIdToApi(this WorkLite work)
        {
            var ret = new JDictionary();
            ret.Add("compositionId", work.WorkId.TinySooidToApi());
            return ret;
        }

        public static JDictionary PerformerIdToApi(this PerformerLite performer)
        {
            var ret = new JDictionary();
            ret.Add("artistId", performer.PerformerId.TinySooidToApi());
            return ret;
        }

        /// <summary>
        /// Pairs the album's mobile id with the truncated, link-free review preview; a null review
        /// gives null.
        /// </summary>
        public static JDictionary AlbumWithExtrasToApi(this AlbumWithExtras albumextras)
        {
            var ret = new JDictionary();
            ret.Add("albumId", AlbumIdForMobile(albumextras.Album).TinySooidToApi());
            ret.Add("review", albumextras.Review.ReviewPreviewToApi());
            return ret;
        }

        /// <summary>
        /// Each optional collection uses ?., so a missing biography, touchstone list or id list is
        /// sent as null instead of an empty list.
        /// </summary>
        public static JDictionary PerformerWithExtrasToApi(this PerformerWithExtras performerextras)
        {
            var ret = new JDictionary();
            ret.Add("artistId", performerextras.Performer.PerformerId.TinySooidToApi());
            ret.Add("biography", performerextras.Biography?.BiographyToApi());
            ret.Add("touchstones", performerextras.Touchstones?.AsJList());
            // "albumIds" gets album ids and "trackIds" gets track ids.
            ret.Add("albumIds", performerextras.Albums?.Select(x => x.AlbumIdForMobile().TinySooidToApi()).AsJList());
            ret.Add("trackIds", performerextras.Tracks?.Select(x => x.TrackIdForMobile().TinySooidToApi()).AsJList());
            ret.Add("workIds", performerextras.Works?.Select(x => x.WorkId.TinySooidToApi()).AsJList());
            return ret;
        }

        /// <summary>
        /// artistId is the performer's tiny API id, sent next to the external artist id, name and
        /// show and album counts, which are passed through unchanged.
        /// </summary>
        public static JDictionary ZenvenexArtistToApi(this ZenvenexArtist zenvenexArtist)
        {
            var ret = new JDictionary();
            ret.Add("artistId", zenvenexArtist.Artist.PerformerId.TinySooidToApi());
            ret.Add("zenvenexArtistId", zenvenexArtist.ArtistId);
            ret.Add("artistName", zenvenexArtist.ArtistName);
            ret.Add("numShows", zenvenexArtist.NumShows);
            ret.Add("numAlbums", zenvenexArtist.NumAlbums);
            return ret;
        }

        public static JDictionary ZenvenexDecadeToApi(this ZenvenexDecade zenvenexDecade)
        {
            var ret = new JDictionary();
            ret.Add("decadeText", zenvenexDecade.DecadeText);
            ret.Add("years", zenvenexDecade.Years.AsJList());
            return ret;
        }

        /// <summary>
        /// Each object becomes at most one Json page item tagged with its kind, its serialized body
        /// and its API id, all at the given priority. Wrapper objects recurse into what they hold,
        /// and versioned lists use only their first version. Any other object type throws
        /// InvalidOperationException.
        /// </summary>
        public static PageItem ToApiMetadataObjects(this IEnumerable objs, Context cx, BrowseSettings settings, Priority priority = Priority.Default)
        {
            var ret = new List<PageItem>();

            void Handle(object obj)
            {
                if (obj is PerformerLite performerlite)
                {
                    // Add returns false for an id already sent on this Context, so that object is
                    // skipped. Albums and tracks are keyed by their mobile ids, matching the ids
                    // other serializers emit.
                    if (cx.SentMetadataObjects.Add(performerlite.PerformerId))
                    {
                        ret.Add(new Json("object.artist", PerformerLiteToApi(performerlite, cx, settings), null, TinySooidToApi(performerlite.PerformerId), priority));
                    }
                }
                else if (obj is AlbumLite albumlite)
                {
                    if (cx.SentMetadataObjects.Add(AlbumIdForMobile(albumlite)))
                    {
                        ret.Add(new Json("object.album", AlbumLiteToApi(albumlite, cx, settings), null, TinySooidToApi(AlbumIdForMobile(albumlite)), priority));
                    }
                }
                else if (obj is TrackLite tracklite)
                {
                    if (cx.SentMetadataObjects.Add(TrackIdForMobile(tracklite)))
                    {
                        ret.Add(new Json("object.track", TrackLiteToApi(tracklite, cx, settings), null, TinySooidToApi(TrackIdForMobile(tracklite)), priority));
                    }
                }
                else if (obj is WorkLite worklite)
                {
                    if (cx.SentMetadataObjects.Add(worklite.WorkId))
                    {
                        ret.Add(new Json("object.composition", WorkLiteToApi(worklite, cx, settings), null, TinySooidToApi(worklite.WorkId), priority));
                    }
                }
                else if (obj is AlbumLiteVersions albumliteversions)
                {
                    Handle(albumliteversions.Albums[0]);
                }
                else if (obj is TrackLiteVersions trackliteversions)
                {
                    Handle(trackliteversions.Tracks[0]);
                }
                else if (obj is AlbumWithExtras albumwithextras)
                {
                    Handle(albumwithextras.Album);
                }
                else if (obj is PerformerWithExtras performerwithextras)
                {
                    Handle(performerwithextras.Performer);
                }
                else if (obj is RecentItem recentitem)
                {
                    // Only the album, track, performer and work of a recent item become metadata
                    // objects; stations, genres, tags and playlists are embedded in full by
                    // RecentItemToApi instead.
                    if (recentitem.Album != null)
                    {
                        Handle(recentitem.Album);
                    }
                    if (recentitem.Track != null)
                    {
                        Handle(recentitem.Track);
                    }
                    if (recentitem.Performer != null)
                    {
                        Handle(recentitem.Performer);
                    }
                    if (recentitem.Work != null)
                    {
                        Handle(recentitem.Work);
                    }
                }
                else if (obj is AutocompleteResult autocompleteresult)
                {
                    // All non-null members are handled here, although AutocompleteResultToApi
                    // references only the first by priority.
                    if (autocompleteresult.Album != null)
                    {
                        Handle(autocompleteresult.Album);
                    }
                    if (autocompleteresult.Track != null)
                    {
                        Handle(autocompleteresult.Track);
                    }
                    if (autocompleteresult.Performer != null)
                    {
                        Handle(autocompleteresult.Performer);
                    }
                    if (autocompleteresult.Work != null)
                    {
                        Handle(autocompleteresult.Work);
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            foreach (var obj in objs)
            {
                Handle(obj);
            }

            // The Group is returned even when empty, which happens when every object was already
            // sent.
            return new Group(ret.ToArray());
        }

        #region Radio

        /// <summary>
        /// Each track of the session item is serialized in full with TrackLiteToApi, not as an id
        /// reference.
        /// </summary>
        public static JDictionary RadioItemToApi(this SwimSessionItem item, Context cx, BrowseSettings settings)
        {
            var ret = new JDictionary();
            ret.Add("tracks", item.Select(x => TrackLiteToApi(x, cx, settings)).AsJList());
            return ret;
        }

        #endregion

        #region helper funcs for code that works with both browser and metadata objects

        /// <summary>
        /// True only for a classical composer whose highest score among ensemble, conductor,
        /// performer and album-artist is below 0.2, with a missing score counted as 0. Scores 0.1,
        /// null, 0.15 and 0.05 give a maximum of 0.15 and true; any single score of 0.2 or more
        /// gives false.
        /// </summary>
        public static bool IsClassicalComposerOnly(this PerformerLite performer)
        {
            if (!performer.IsClassicalComposer)
            {
                return false;
            }

            return new[] {
                performer.Ensembleness.GetValueOrDefault(), performer.Conductorness.GetValueOrDefault(),
                performer.Performerness.GetValueOrDefault(), performer.AlbumArtistness.GetValueOrDefault()
            }.Max() < 0.2;
        }

        /// <summary>
        /// Recursively copies the JSON tree into plain Dictionary and List objects, so nested
        /// JDictionary and JList values at any depth become plain collections. Other values are
        /// stored as they are.
        /// </summary>
        public static Dictionary<object, object> ToMessagePack(this JDictionary jd)
        {
            var objdict = new Dictionary<object, object>();

            foreach (var kvp in jd)
            {
                if (kvp.Value is JDictionary jdict)
                {
                    objdict[kvp.Key] = jdict.ToMessagePack();
                }
                else if (kvp.Value is JList jlist)
                {
                    objdict[kvp.Key] = jlist.ToMessagePack();
                }
                else
                {
                    objdict[kvp.Key] = kvp.Value;
                }
            }


            return objdict;
        }

        /// <summary>
        /// List counterpart of the dictionary overload; the two call each other to follow arbitrary
        /// nesting.
        /// </summary>
        public static List<object> ToMessagePack(this JList jd)
        {
            var objlist = new List<object>();

            foreach (var item in jd)
            {
                if (item is JList jlist)
                {
                    objlist.Add(jlist.ToMessagePack());
                }
                else if (item is JDictionary jdict)
                {
                    objlist.Add(jdict.ToMessagePack());
                }
                else
                {
                    objlist.Add(item);
                }
            }

            return objlist;
        }

        /// <summary>
        /// Returns ExternalPerformerId only when it is set and its Type is 191; otherwise it
        /// returns null.
        /// </summary>
        public static Sooid? GetZalsabexPerformerId(this Performer performer)
        {
            if (!performer.ExternalPerformerId.HasValue)
            {
                return default(Sooid?);
            }
            if (performer.ExternalPerformerId.Value.Type != 191)
            {
                return default(Sooid?);
            }
            return performer.ExternalPerformerId.Value;
        }

        #endregion

        /// <summary>
        /// Unrecognized or null input falls back to Quality.Original, the same as "original".
        /// </summary>
        public static Quality ParseQuality(this string s)
        {
            switch (s)
            {
                case "original":
                    return Quality.Original;
                case "cd":
                    return Quality.CD;
                case "lossyHigh":
                    return Quality.LossyHigh;
                case "lossy":
                    return Quality.Lossy;
            }
            return Quality.Original;
        }

        /// <summary>
        /// Starts one GetTag request per id and wraps each callback in a Task through a
        /// TaskCompletionSource, so all requests run at once and are awaited together. Each
        /// callback must complete exactly once: a second SetResult throws, and a missing one leaves
        /// the await pending. Failed lookups are logged and skipped, so the result can be shorter
        /// than tagSooids.
        /// </summary>
        public static async Task<IList<TagLite>> GetTagLitesFromSooids(this Context cx, IList<Sooid> tagSooids)
        {
            var tagLites = new List<TagLite>();

            var tasks = new List<Task<Result<Tag>>>();
            foreach(var tag in tagSooids)
            {
                var tcs = new TaskCompletionSource<Result<Tag>>();
                cx.Api.Library.GetTag(cx.Profile, tag, res => { tcs.SetResult(res); });
                tasks.Add(tcs.Task);
            }

            // Task.WhenAll returns results in the order the tasks were added, so successful tags
            // keep the input order.
            foreach (var res in await Task.WhenAll(tasks))
            {
                if (res.IsSuccess)
                {
                    tagLites.Add(res.Value);
                }
                else
                {
                    Base.Log.WriteWarning($"GetTagLitesFromSooids: Failed to get tag: {res.Status}");
                }
            }

            return tagLites;
        }
    }
}
