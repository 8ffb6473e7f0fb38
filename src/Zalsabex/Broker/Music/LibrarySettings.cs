/*
 * Holds a music library's user settings, saves them as a versioned JSON document through the
 * library database, and works off the re-processing that a settings change causes. The constructor
 * starts from built-in defaults, overlays any stored values, and derives the tag-splitting and
 * album-version objects. Edit applies a partial change, raises one sequence counter per affected
 * area, marks the affected performers, albums or tracks dirty, and saves. Tracks, albums and
 * performers are queued through the Add and Remove methods. EndMutation then calls Spin, which
 * stamps a bounded batch of database rows with the current counters and re-arms itself until the
 * queues drain, reporting progress as a background operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicDb;
using Zalsabex;
using Base;
using Zalsabex.JSONExtensions;
using Eldelin;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Api;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Every setting appears in up to five places that must agree: its default in the constructor,
    /// its JSON key read in the constructor, its branch in Edit, its entry in EditInfo and, for
    /// delimiter and album-version settings, the copy made by _Update. A key spelled differently in
    /// the constructor and in Edit would save a value that is never read back.
    /// </summary>
    public class LibrarySettings
    {
        /// <summary>
        /// Owner whose Database, Env, collections, State and Update methods this class calls;
        /// assigned once in the constructor.
        /// </summary>
        Library _library;

        /// <summary>
        /// Replaced by a new object in _Update after loading and after each Edit, rather than
        /// changed in place.
        /// </summary>
        public MusicTagsSettings MusicTagsSettings { get; private set; }
        public AlbumVersionMungeSettings AlbumVersionMungeSettings { get; private set; }

        /// <summary>
        /// The persisted settings document. Besides the version and the five counters it holds only
        /// keys that were stored before or changed through Edit; an absent key leaves the
        /// constructor default in force.
        /// </summary>
        JDictionary _settings_json;
        /// <summary>
        /// Set whenever the pending-work queues change, and by Spin's posted callback while work
        /// remains; EndMutation clears it and runs Spin.
        /// </summary>
        bool _dirty;

        /// <summary>
        /// Sequence counters, one per area of derived data. Each starts at 1, is restored from a
        /// matching stored document, and is raised by one in Edit when a setting in its area
        /// changes. Spin writes the current value into each row it processes, so a row holding an
        /// older number has not been processed since the last change in that area.
        /// </summary>
        public int TrackSettingsSeq;
        public int AlbumSettingsSeq;
        public int PerformerSettingsSeq;
        public int ClumpingSettingsSeq;
        public int ComputeSettingsSeq;

        /// <summary>
        /// A stored document whose "version" differs from this is ignored in full: the constructor
        /// replaces it with a fresh one, so every setting falls back to its default.
        /// </summary>
        private const int SettingsVersion = 1;

        public bool UseMetadataGenres { get; private set; }
        public bool UseLocalGenres { get; private set; }

        public bool AlbumPreferLocalTitle { get; private set; }
        public bool AlbumPreferLocalOriginalReleaseDate { get; private set; }
        public bool AlbumPreferLocalReleaseDate { get; private set; }
        public bool AlbumPreferLocalLabels { get; private set; }
        /// <summary>
        /// String-valued mode rather than a flag; it defaults to "best" and Edit compares it by
        /// string value.
        /// </summary>
        public string AlbumPreferLocalMainImage { get; private set; }
        public bool AlbumPreferLocalProductCode { get; private set; }
        public bool AlbumPreferLocalCatalogNumber { get; private set; }
        public bool AlbumPreferLocalCountry { get; private set; }
        public bool AlbumPreferLocalPerformedBy { get; private set; }
        public bool AlbumPreferLocalPerformanceGrouping { get; private set; }

        public bool DiscPreferLocalTitle { get; private set; }
        public bool DiscPreferLocalReleaseDate { get; private set; }
        public string DiscPreferLocalImage { get; private set; }

        public bool TrackPreferLocalTitle { get; private set; }
        public bool TrackPreferLocalTrackNumber { get; private set; }
        public bool TrackPreferLocalMediaNumber { get; private set; }
        public bool TrackPreferLocalPerformanceStartDate { get; private set; }
        public bool TrackPreferLocalPerformanceEndDate { get; private set; }
        public bool TrackPreferLocalPerformanceLocation { get; private set; }

        /// <summary>
        /// The six credit settings are string modes that default to "metadata"; Edit compares them
        /// by string value.
        /// </summary>
        public string TrackPreferLocalMainPerformerCredits { get; private set; }
        public string TrackPreferLocalComposerCredits { get; private set; }
        public string TrackPreferLocalProductionCredits { get; private set; }
        public string TrackPreferLocalPerformerCredits { get; private set; }
        public string TrackPreferLocalEnsembleCredits { get; private set; }
        public string TrackPreferLocalConductorCredits { get; private set; }

        public bool TrackPreferLocalIsLive { get; private set; }

        public bool TrackPreferLocalLyrics { get; private set; }
        public bool TrackPreferLocalLRC { get; private set; }

        /// <summary>
        /// String mode defaulting to "zalsabex_import_time"; changing it raises the track counter
        /// in Edit.
        /// </summary>
        public string TrackImportDateBehavior { get; private set; }
        public bool TrackImportDateUseImportDateTag { get; private set; }

        public bool TrackUseReplayGainTags { get; private set; }
        public bool TrackPreferReplayGainTags { get; private set; }

        public bool AlbumVersionSupportsParens { get; private set; }
        public bool AlbumVersionSupportsBrackets { get; private set; }
        public bool AlbumVersionSupportsBraces { get; private set; }
        public bool AlbumVersionSupportsAngles { get; private set; }
        public bool AlbumVersionExtractFromAlbumTitleTag { get; private set; }
        public bool AlbumVersionExtractFromVersionTag { get; private set; }
        public bool AlbumVersionExtractFromPaths { get; private set; }

        /// <summary>
        /// Space-separated list of delimiters as entered; _Update splits it into the arrays placed
        /// in MusicTagsSettings.
        /// </summary>
        public string ArtistTagDelimiters { get; private set; }
        public string GenreTagDelimiters { get; private set; }
        /// <summary>
        /// Splitting on spaces with empty entries dropped lets several delimiters be listed in one
        /// string and tolerates repeated spaces.
        /// </summary>
        private static readonly char[] _delimiter_separators = new char[] { ' ' };
        /// <summary>
        /// Appended to both delimiter arrays by _Update, so a newline splits artist and genre tags
        /// whatever the user entered.
        /// </summary>
        private static readonly string[] _newline_delimiter = new string[] { "\n" };
        /// <summary>
        /// Pending per-track work. A track stays in the map while at least one of its three flags
        /// is set; Spin removes the entry once the track is processed.
        /// </summary>
        Dictionary<LibraryTrack,TrackWork> _tracks = new Dictionary<LibraryTrack,TrackWork>();
        /// <summary>
        /// Albums and performers queued for processing; the sets make a second Add of the same item
        /// a no-op.
        /// </summary>
        HashSet<LibraryAlbum> _albums = new HashSet<LibraryAlbum>();
        HashSet<LibraryPerformer> _performers = new HashSet<LibraryPerformer>();
        /// <summary>
        /// Counts queued and finished work units: Charge when a unit is queued, Refund when it is
        /// withdrawn before processing, Credit when Spin finishes it. Each TrackWork flag counts as
        /// one unit.
        /// </summary>
        readonly ProgressPair _progress = new ProgressPair();

        /// <summary>
        /// Builds the settings in three steps: hard-coded defaults, then stored values, then
        /// derived objects. The defaults must be assigned first because each stored lookup falls
        /// back to the current property value.
        /// </summary>
        public LibrarySettings(Library library)
        {
            _library = library;

            // Counters start at 1; stored values replace them only when a matching document loads.
            TrackSettingsSeq = 1;
            AlbumSettingsSeq = 1;
            PerformerSettingsSeq = 1;
            ClumpingSettingsSeq = 1;
            ComputeSettingsSeq = 1;

            UseMetadataGenres = true;
            UseLocalGenres = false;

            AlbumPreferLocalTitle = false;
            AlbumPreferLocalOriginalReleaseDate = false;
            AlbumPreferLocalReleaseDate = false;
            AlbumPreferLocalLabels = true;
            AlbumPreferLocalMainImage = "best";
            AlbumPreferLocalProductCode = true;
            AlbumPreferLocalCatalogNumber = true;
            AlbumPreferLocalCountry = true;
            AlbumPreferLocalPerformedBy = false;
            AlbumPreferLocalPerformanceGrouping = false;

            DiscPreferLocalTitle = false;
            DiscPreferLocalReleaseDate = false;
            DiscPreferLocalImage = "best";

            TrackPreferLocalTitle = false;
            TrackPreferLocalPerformanceStartDate = false;
            TrackPreferLocalPerformanceEndDate = false;
            TrackPreferLocalPerformanceLocation = false;
            TrackPreferLocalTrackNumber = false;
            TrackPreferLocalMediaNumber = false;

            TrackPreferLocalMainPerformerCredits = "metadata";
            TrackPreferLocalComposerCredits = "metadata";
            TrackPreferLocalProductionCredits = "metadata";
            TrackPreferLocalPerformerCredits = "metadata";
            TrackPreferLocalEnsembleCredits = "metadata";
            TrackPreferLocalConductorCredits = "metadata";

            TrackPreferLocalIsLive = false;

            TrackPreferLocalLyrics = false;
            TrackPreferLocalLRC = false;

            TrackImportDateBehavior = "zalsabex_import_time";
            TrackImportDateUseImportDateTag = false;

            TrackUseReplayGainTags = false;
            TrackPreferReplayGainTags = false;

            AlbumVersionSupportsParens = true;
            AlbumVersionSupportsBrackets = true;
            AlbumVersionSupportsBraces = true;
            AlbumVersionSupportsAngles = true;
            AlbumVersionExtractFromAlbumTitleTag = false;
            AlbumVersionExtractFromVersionTag = true;
            AlbumVersionExtractFromPaths = true;

            // Default artist list is a lone semicolon, which _Update extends with a newline.
            ArtistTagDelimiters = ";";
            // Default genre list holds two delimiters separated by a space: a semicolon and a
            // comma.
            GenreTagDelimiters = "; ,";

            // The stored document is used only when loading succeeds and its version matches; the
            // counters are read only in this branch because the fresh document in the else branch
            // already carries them.
            if (_library.Database.TryLoadSettings(out _settings_json) &&
                _settings_json.GetInt("version") == SettingsVersion)
            {
                // A missing counter key keeps the starting value of 1.
                TrackSettingsSeq = _settings_json.GetOptInt("track_settings_seq") ?? TrackSettingsSeq;
                AlbumSettingsSeq = _settings_json.GetOptInt("album_settings_seq") ?? AlbumSettingsSeq;
                PerformerSettingsSeq = _settings_json.GetOptInt("performer_settings_seq") ?? PerformerSettingsSeq;
                ClumpingSettingsSeq = _settings_json.GetOptInt("clumping_settings_seq") ?? ClumpingSettingsSeq;
                ComputeSettingsSeq = _settings_json.GetOptInt("compute_settings_seq") ?? ComputeSettingsSeq;
            }
            else
            {
                // Fresh document holding just the version and the counters at 1. It reaches the
                // database only on the first Edit, since the constructor's _Update call passes
                // false.
                _settings_json = new JDictionary
                {
                    { "version",                SettingsVersion },
                    { "track_settings_seq",     TrackSettingsSeq },
                    { "album_settings_seq",     AlbumSettingsSeq },
                    { "performer_settings_seq", PerformerSettingsSeq },
                    { "clumping_settings_seq",  ClumpingSettingsSeq },
                    { "compute_settings_seq",   ComputeSettingsSeq }
                };
            }

            // Each read falls back to the default already in the property when the lookup yields
            // null. After the else branch the document has only version and counter keys, so all
            // of these reads keep the defaults.
            UseMetadataGenres = _settings_json.GetOptBool("use_metadata_genres") ?? UseMetadataGenres;
            UseLocalGenres = _settings_json.GetOptBool("use_local_genres") ?? UseLocalGenres;

            AlbumPreferLocalTitle = _settings_json.GetOptBool("album_prefer_local_title") ?? AlbumPreferLocalTitle;
            AlbumPreferLocalOriginalReleaseDate = _settings_json.GetOptBool("album_prefer_local_original_release_date") ?? AlbumPreferLocalOriginalReleaseDate;
            AlbumPreferLocalReleaseDate = _settings_json.GetOptBool("album_prefer_local_release_date") ?? AlbumPreferLocalReleaseDate;
            AlbumPreferLocalLabels = _settings_json.GetOptBool("album_prefer_local_labels") ?? AlbumPreferLocalLabels;
            AlbumPreferLocalMainImage = _settings_json.GetOptString("album_prefer_local_main_image") ?? AlbumPreferLocalMainImage;
            AlbumPreferLocalProductCode = _settings_json.GetOptBool("album_prefer_local_product_code") ?? AlbumPreferLocalProductCode;
            AlbumPreferLocalCatalogNumber = _settings_json.GetOptBool("album_prefer_local_catalog_number") ?? AlbumPreferLocalCatalogNumber;
            AlbumPreferLocalCountry = _settings_json.GetOptBool("album_prefer_local_country") ?? AlbumPreferLocalCountry;
            AlbumPreferLocalPerformedBy = _settings_json.GetOptBool("album_prefer_local_performed_by") ?? AlbumPreferLocalPerformedBy;
            AlbumPreferLocalPerformanceGrouping = _settings_json.GetOptBool("album_prefer_local_performance_grouping") ?? AlbumPreferLocalPerformanceGrouping;

            DiscPreferLocalTitle = _settings_json.GetOptBool("disc_prefer_local_title") ?? DiscPreferLocalTitle;
            DiscPreferLocalReleaseDate = _settings_json.GetOptBool("disc_prefer_local_release_date") ?? DiscPreferLocalReleaseDate;
            DiscPreferLocalImage = _settings_json.GetOptString("disc_prefer_local_image") ?? DiscPreferLocalImage;

            TrackPreferLocalTitle = _settings_json.GetOptBool("track_prefer_local_title") ?? TrackPreferLocalTitle;
            TrackPreferLocalPerformanceStartDate = _settings_json.GetOptBool("track_prefer_local_performance_start_date") ?? TrackPreferLocalPerformanceStartDate;
            TrackPreferLocalPerformanceEndDate = _settings_json.GetOptBool("track_prefer_local_performance_end_date") ?? TrackPreferLocalPerformanceEndDate;
            TrackPreferLocalPerformanceLocation = _settings_json.GetOptBool("track_prefer_local_performance_location") ?? TrackPreferLocalPerformanceLocation;
            TrackPreferLocalTrackNumber = _settings_json.GetOptBool("track_prefer_local_track_number") ?? TrackPreferLocalTrackNumber;
            TrackPreferLocalMediaNumber = _settings_json.GetOptBool("track_prefer_local_media_number") ?? TrackPreferLocalMediaNumber;

            TrackPreferLocalMainPerformerCredits = _settings_json.GetOptString("track_prefer_local_main_performer_credits") ?? TrackPreferLocalMainPerformerCredits;
            TrackPreferLocalPerformerCredits = _settings_json.GetOptString("track_prefer_local_performer_credits") ?? TrackPreferLocalPerformerCredits;
            TrackPreferLocalComposerCredits = _settings_json.GetOptString("track_prefer_local_composer_credits") ?? TrackPreferLocalComposerCredits;
            TrackPreferLocalConductorCredits = _settings_json.GetOptString("track_prefer_local_conductor_credits") ?? TrackPreferLocalConductorCredits;
            TrackPreferLocalEnsembleCredits = _settings_json.GetOptString("track_prefer_local_ensemble_credits") ?? TrackPreferLocalEnsembleCredits;
            TrackPreferLocalProductionCredits = _settings_json.GetOptString("track_prefer_local_production_credits") ?? TrackPreferLocalProductionCredits;

            TrackPreferLocalIsLive = _settings_json.GetOptBool("track_prefer_local_is_live") ?? TrackPreferLocalIsLive;

            TrackPreferLocalLyrics = _settings_json.GetOptBool("track_prefer_local_lyrics") ?? TrackPreferLocalLyrics;
            TrackPreferLocalLRC = _settings_json.GetOptBool("track_prefer_local_lrc") ?? TrackPreferLocalLRC;

            TrackImportDateBehavior = _settings_json.GetOptString("track_import_date_behavior") ?? TrackImportDateBehavior;
            TrackImportDateUseImportDateTag = _settings_json.GetOptBool("track_import_date_use_import_date_tag") ?? TrackImportDateUseImportDateTag;

            TrackUseReplayGainTags = _settings_json.GetOptBool("track_use_replaygain_tags") ?? TrackUseReplayGainTags;
            TrackPreferReplayGainTags = _settings_json.GetOptBool("track_prefer_replaygain_tags") ?? TrackPreferReplayGainTags;

            AlbumVersionSupportsParens = _settings_json.GetOptBool("album_version_supports_parens") ?? AlbumVersionSupportsParens;
            AlbumVersionSupportsBrackets = _settings_json.GetOptBool("album_version_supports_brackets") ?? AlbumVersionSupportsBrackets;
            AlbumVersionSupportsBraces = _settings_json.GetOptBool("album_version_supports_braces") ?? AlbumVersionSupportsBraces;
            AlbumVersionSupportsAngles = _settings_json.GetOptBool("album_version_supports_angles") ?? AlbumVersionSupportsAngles;
            AlbumVersionExtractFromAlbumTitleTag = _settings_json.GetOptBool("album_version_extract_from_album_title_tag") ?? AlbumVersionExtractFromAlbumTitleTag;
            AlbumVersionExtractFromVersionTag = _settings_json.GetOptBool("album_version_extract_from_version_tag") ?? AlbumVersionExtractFromVersionTag;
            // The key here is "album_version_extract_from_path", singular, and Edit writes the
            // same key.
            AlbumVersionExtractFromPaths = _settings_json.GetOptBool("album_version_extract_from_path") ?? AlbumVersionExtractFromPaths;

            ArtistTagDelimiters = _settings_json.GetOptString("artist_tag_delimiters") ?? ArtistTagDelimiters;
            GenreTagDelimiters = _settings_json.GetOptString("genre_tag_delimiters") ?? GenreTagDelimiters;

            // Derives the tag and album-version objects without saving, so constructing the
            // settings writes nothing to the database.
            _Update(false);
        }

        /// <summary>
        /// Rebuilds MusicTagsSettings and AlbumVersionMungeSettings from the current properties
        /// and, unless save is false, writes the whole settings document to the database.
        /// </summary>
        void _Update(bool save = true)
        {
            // Example: GenreTagDelimiters "; ," splits on the space into ";" and ",", then gains
            // "\n", giving three genre delimiters; the default artist list ";" gives ";" and "\n".
            // An empty or all-space string yields only the newline.
            MusicTagsSettings = new MusicTagsSettings
            {
                ArtistDelimiters = ArtistTagDelimiters
                    .Split(_delimiter_separators, StringSplitOptions.RemoveEmptyEntries)
                    .Concat(_newline_delimiter)
                    .ToArray(),
                GenreDelimiters = GenreTagDelimiters
                    .Split(_delimiter_separators, StringSplitOptions.RemoveEmptyEntries)
                    .Concat(_newline_delimiter)
                    .ToArray()
            };
            AlbumVersionMungeSettings = new AlbumVersionMungeSettings
            {
                SupportsParens = AlbumVersionSupportsParens,
                SupportsBrackets = AlbumVersionSupportsBrackets,
                SupportsBraces = AlbumVersionSupportsBraces,
                SupportsAngles = AlbumVersionSupportsAngles,
                ExtractFromAlbumTitleTag = AlbumVersionExtractFromAlbumTitleTag,
                ExtractFromVersionTag = AlbumVersionExtractFromVersionTag,
                ExtractFromPaths = AlbumVersionExtractFromPaths
            };
            // The derived objects are assigned before saving, so they match the properties even if
            // the save fails.
            if (save)
            {
                _library.Database.SaveSettings(_settings_json);
            }
        }

        /// <summary>
        /// Applies a partial edit: a null field leaves that setting as is, and a value equal to the
        /// current one is skipped, so it neither raises a counter nor marks anything dirty. Each
        /// real change updates the property and its JSON key and sets one or more area flags;
        /// afterwards each raised flag bumps its counter once, however many settings in that area
        /// changed. It ends by saving through _Update even when nothing changed.
        /// </summary>
        public void Edit(LibrarySettingsEdit edit)
        {
            // Area flags: spin_tracks raises the track counter and the others the counter of the
            // same name; tracks are dirtied for spin_tracks, update_clumping or update_compute.
            bool spin_tracks = false;
            bool update_albums = false;
            bool update_clumping = false;
            bool update_compute = false;
            bool update_performers = false;

            // Genre sources affect both albums and performers, so both areas are refreshed.
            if (edit.UseMetadataGenres != null && edit.UseMetadataGenres.Value != UseMetadataGenres)
            {
                UseMetadataGenres = edit.UseMetadataGenres.Value;
                update_albums = true;
                update_performers = true;
                _settings_json["use_metadata_genres"] = edit.UseMetadataGenres.Value;
            }
            if (edit.UseLocalGenres != null && edit.UseLocalGenres.Value != UseLocalGenres)
            {
                UseLocalGenres = edit.UseLocalGenres.Value;
                update_albums = true;
                update_performers = true;
                _settings_json["use_local_genres"] = edit.UseLocalGenres.Value;
            }

            if (edit.AlbumPreferLocalTitle != null && edit.AlbumPreferLocalTitle.Value != AlbumPreferLocalTitle)
            {
                AlbumPreferLocalTitle = edit.AlbumPreferLocalTitle.Value;
                update_albums = true;
                _settings_json["album_prefer_local_title"] = edit.AlbumPreferLocalTitle.Value;
            }
            if (edit.AlbumPreferLocalOriginalReleaseDate != null && edit.AlbumPreferLocalOriginalReleaseDate.Value != AlbumPreferLocalOriginalReleaseDate)
            {
                AlbumPreferLocalOriginalReleaseDate = edit.AlbumPreferLocalOriginalReleaseDate.Value;
                update_albums = true;
                _settings_json["album_prefer_local_original_release_date"] = edit.AlbumPreferLocalOriginalReleaseDate.Value;
            }
            if (edit.AlbumPreferLocalReleaseDate != null && edit.AlbumPreferLocalReleaseDate.Value != AlbumPreferLocalReleaseDate)
            {
                AlbumPreferLocalReleaseDate = edit.AlbumPreferLocalReleaseDate.Value;
                update_albums = true;
                _settings_json["album_prefer_local_release_date"] = edit.AlbumPreferLocalReleaseDate.Value;
            }
            if (edit.AlbumPreferLocalLabels != null && edit.AlbumPreferLocalLabels != AlbumPreferLocalLabels)
            {
                AlbumPreferLocalLabels = edit.AlbumPreferLocalLabels.Value;
                update_albums = true;
                _settings_json["album_prefer_local_labels"] = edit.AlbumPreferLocalLabels;
            }
            // Strings are compared by value, so sending "best" when it is already "best" changes
            // nothing.
            if (edit.AlbumPreferLocalMainImage != null && edit.AlbumPreferLocalMainImage != AlbumPreferLocalMainImage)
            {
                AlbumPreferLocalMainImage = edit.AlbumPreferLocalMainImage;
                update_albums = true;
                _settings_json["album_prefer_local_main_image"] = edit.AlbumPreferLocalMainImage;
            }
            if (edit.AlbumPreferLocalProductCode != null && edit.AlbumPreferLocalProductCode.Value != AlbumPreferLocalProductCode)
            {
                AlbumPreferLocalProductCode = edit.AlbumPreferLocalProductCode.Value;
                update_albums = true;
                _settings_json["album_prefer_local_product_code"] = edit.AlbumPreferLocalProductCode.Value;
            }
            if (edit.AlbumPreferLocalCatalogNumber != null && edit.AlbumPreferLocalCatalogNumber.Value != AlbumPreferLocalCatalogNumber)
            {
                AlbumPreferLocalCatalogNumber = edit.AlbumPreferLocalCatalogNumber.Value;
                update_albums = true;
                _settings_json["album_prefer_local_catalog_number"] = edit.AlbumPreferLocalCatalogNumber.Value;
            }
            if (edit.AlbumPreferLocalCountry != null && edit.AlbumPreferLocalCountry.Value != AlbumPreferLocalCountry)
            {
                AlbumPreferLocalCountry = edit.AlbumPreferLocalCountry.Value;
                update_albums = true;
                _settings_json["album_prefer_local_country"] = edit.AlbumPreferLocalCountry.Value;
            }
            if (edit.AlbumPreferLocalPerformedBy != null && edit.AlbumPreferLocalPerformedBy.Value != AlbumPreferLocalPerformedBy)
            {
                AlbumPreferLocalPerformedBy = edit.AlbumPreferLocalPerformedBy.Value;
                update_albums = true;
                _settings_json["album_prefer_local_performed_by"] = edit.AlbumPreferLocalPerformedBy.Value;
            }
            // Unlike the other album settings, this one raises the compute counter and re-dirties
            // tracks instead of albums.
            if (edit.AlbumPreferLocalPerformanceGrouping != null && edit.AlbumPreferLocalPerformanceGrouping.Value != AlbumPreferLocalPerformanceGrouping)
            {
                AlbumPreferLocalPerformanceGrouping = edit.AlbumPreferLocalPerformanceGrouping.Value;
                update_compute = true;
                _settings_json["album_prefer_local_performance_grouping"] = edit.AlbumPreferLocalPerformanceGrouping.Value;
            }

            if (edit.DiscPreferLocalTitle != null && edit.DiscPreferLocalTitle.Value != DiscPreferLocalTitle)
            {
                DiscPreferLocalTitle = edit.DiscPreferLocalTitle.Value;
                update_albums = true;
                _settings_json["disc_prefer_local_title"] = edit.DiscPreferLocalTitle.Value;
            }
            if (edit.DiscPreferLocalReleaseDate != null && edit.DiscPreferLocalReleaseDate.Value != DiscPreferLocalReleaseDate)
            {
                DiscPreferLocalReleaseDate = edit.DiscPreferLocalReleaseDate.Value;
                update_albums = true;
                _settings_json["disc_prefer_local_release_date"] = edit.DiscPreferLocalReleaseDate.Value;
            }
            if (edit.DiscPreferLocalImage != null && edit.DiscPreferLocalImage != DiscPreferLocalImage)
            {
                DiscPreferLocalImage = edit.DiscPreferLocalImage;
                update_albums = true;
                _settings_json["disc_prefer_local_image"] = edit.DiscPreferLocalImage;
            }

            // Track-level preferences, including credits, lyrics, ReplayGain and import-date
            // behavior, raise the track counter.
            if (edit.TrackPreferLocalTitle != null && edit.TrackPreferLocalTitle.Value != TrackPreferLocalTitle)
            {
                TrackPreferLocalTitle = edit.TrackPreferLocalTitle.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_title"] = edit.TrackPreferLocalTitle.Value;
            }
            if (edit.TrackPreferLocalIsLive != null && edit.TrackPreferLocalIsLive.Value != TrackPreferLocalIsLive)
            {
                TrackPreferLocalIsLive = edit.TrackPreferLocalIsLive.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_is_live"] = edit.TrackPreferLocalIsLive.Value;
            }
            if (edit.TrackPreferLocalLyrics != null && edit.TrackPreferLocalLyrics.Value != TrackPreferLocalLyrics)
            {
                TrackPreferLocalLyrics = edit.TrackPreferLocalLyrics.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_lyrics"] = edit.TrackPreferLocalLyrics.Value;
            }
            if (edit.TrackPreferLocalLRC != null && edit.TrackPreferLocalLRC.Value != TrackPreferLocalLRC)
            {
                TrackPreferLocalLRC = edit.TrackPreferLocalLRC.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_lrc"] = edit.TrackPreferLocalLRC.Value;
            }
            if (edit.TrackPreferLocalPerformanceStartDate != null && edit.TrackPreferLocalPerformanceStartDate.Value != TrackPreferLocalPerformanceStartDate)
            {
                TrackPreferLocalPerformanceStartDate = edit.TrackPreferLocalPerformanceStartDate.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_performance_start_date"] = edit.TrackPreferLocalPerformanceStartDate.Value;
            }
            if (edit.TrackPreferLocalPerformanceEndDate != null && edit.TrackPreferLocalPerformanceEndDate.Value != TrackPreferLocalPerformanceEndDate)
            {
                TrackPreferLocalPerformanceEndDate = edit.TrackPreferLocalPerformanceEndDate.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_performance_end_date"] = edit.TrackPreferLocalPerformanceEndDate.Value;
            }
            if (edit.TrackPreferLocalPerformanceLocation != null && edit.TrackPreferLocalPerformanceLocation.Value != TrackPreferLocalPerformanceLocation)
            {
                TrackPreferLocalPerformanceLocation = edit.TrackPreferLocalPerformanceLocation.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_performance_location"] = edit.TrackPreferLocalPerformanceLocation.Value;
            }
            if (edit.TrackPreferLocalTrackNumber != null && edit.TrackPreferLocalTrackNumber.Value != TrackPreferLocalTrackNumber)
            {
                TrackPreferLocalTrackNumber = edit.TrackPreferLocalTrackNumber.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_track_number"] = edit.TrackPreferLocalTrackNumber.Value;
            }
            if (edit.TrackPreferLocalMediaNumber != null && edit.TrackPreferLocalMediaNumber.Value != TrackPreferLocalMediaNumber)
            {
                TrackPreferLocalMediaNumber = edit.TrackPreferLocalMediaNumber.Value;
                spin_tracks = true;
                _settings_json["track_prefer_local_media_number"] = edit.TrackPreferLocalMediaNumber.Value;
            }
            if (edit.TrackPreferLocalMainPerformerCredits != null && edit.TrackPreferLocalMainPerformerCredits != TrackPreferLocalMainPerformerCredits)
            {
                TrackPreferLocalMainPerformerCredits = edit.TrackPreferLocalMainPerformerCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_main_performer_credits"] = edit.TrackPreferLocalMainPerformerCredits;
            }
            if (edit.TrackPreferLocalComposerCredits != null && edit.TrackPreferLocalComposerCredits != TrackPreferLocalComposerCredits)
            {
                TrackPreferLocalComposerCredits = edit.TrackPreferLocalComposerCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_composer_credits"] = edit.TrackPreferLocalComposerCredits;
            }
            if (edit.TrackPreferLocalConductorCredits != null && edit.TrackPreferLocalConductorCredits != TrackPreferLocalConductorCredits)
            {
                TrackPreferLocalConductorCredits = edit.TrackPreferLocalConductorCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_conductor_credits"] = edit.TrackPreferLocalConductorCredits;
            }
            if (edit.TrackPreferLocalEnsembleCredits != null && edit.TrackPreferLocalEnsembleCredits != TrackPreferLocalEnsembleCredits)
            {
                TrackPreferLocalEnsembleCredits = edit.TrackPreferLocalEnsembleCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_ensemble_credits"] = edit.TrackPreferLocalEnsembleCredits;
            }
            if (edit.TrackPreferLocalProductionCredits != null && edit.TrackPreferLocalProductionCredits != TrackPreferLocalProductionCredits)
            {
                TrackPreferLocalProductionCredits = edit.TrackPreferLocalProductionCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_production_credits"] = edit.TrackPreferLocalProductionCredits;
            }
            if (edit.TrackPreferLocalPerformerCredits != null && edit.TrackPreferLocalPerformerCredits != TrackPreferLocalPerformerCredits)
            {
                TrackPreferLocalPerformerCredits = edit.TrackPreferLocalPerformerCredits;
                spin_tracks = true;
                _settings_json["track_prefer_local_performer_credits"] = edit.TrackPreferLocalPerformerCredits;
            }
            if (edit.TrackUseReplayGainTags != null && edit.TrackUseReplayGainTags.Value != TrackUseReplayGainTags)
            {
                TrackUseReplayGainTags = edit.TrackUseReplayGainTags.Value;
                spin_tracks = true;
                _settings_json["track_use_replaygain_tags"] = edit.TrackUseReplayGainTags.Value;
            }
            if (edit.TrackPreferReplayGainTags != null && edit.TrackPreferReplayGainTags.Value != TrackPreferReplayGainTags)
            {
                TrackPreferReplayGainTags = edit.TrackPreferReplayGainTags.Value;
                spin_tracks = true;
                _settings_json["track_prefer_replaygain_tags"] = edit.TrackPreferReplayGainTags.Value;
            }
            if (edit.TrackImportDateBehavior != null && edit.TrackImportDateBehavior != TrackImportDateBehavior)
            {
                TrackImportDateBehavior = edit.TrackImportDateBehavior;
                spin_tracks = true;
                _settings_json["track_import_date_behavior"] = edit.TrackImportDateBehavior;
            }
            // The import-date tag option counts as a clumping change rather than a track change.
            if (edit.TrackImportDateUseImportDateTag != null && edit.TrackImportDateUseImportDateTag.Value != TrackImportDateUseImportDateTag)
            {
                TrackImportDateUseImportDateTag = edit.TrackImportDateUseImportDateTag.Value;
                update_clumping = true;
                _settings_json["track_import_date_use_import_date_tag"] = edit.TrackImportDateUseImportDateTag.Value;
            }

            // Album-version parsing and the tag delimiters feed the objects that _Update rebuilds
            // below, and raise the clumping counter.
            if (edit.AlbumVersionSupportsParens != null && edit.AlbumVersionSupportsParens.Value != AlbumVersionSupportsParens)
            {
                AlbumVersionSupportsParens = edit.AlbumVersionSupportsParens.Value;
                update_clumping = true;
                _settings_json["album_version_supports_parens"] = edit.AlbumVersionSupportsParens.Value;
            }
            if (edit.AlbumVersionSupportsBrackets != null && edit.AlbumVersionSupportsBrackets.Value != AlbumVersionSupportsBrackets)
            {
                AlbumVersionSupportsBrackets = edit.AlbumVersionSupportsBrackets.Value;
                update_clumping = true;
                _settings_json["album_version_supports_brackets"] = edit.AlbumVersionSupportsBrackets.Value;
            }
            if (edit.AlbumVersionSupportsBraces != null && edit.AlbumVersionSupportsBraces.Value != AlbumVersionSupportsBraces)
            {
                AlbumVersionSupportsBraces = edit.AlbumVersionSupportsBraces.Value;
                update_clumping = true;
                _settings_json["album_version_supports_braces"] = edit.AlbumVersionSupportsBraces.Value;
            }
            if (edit.AlbumVersionSupportsAngles != null && edit.AlbumVersionSupportsAngles.Value != AlbumVersionSupportsAngles)
            {
                AlbumVersionSupportsAngles = edit.AlbumVersionSupportsAngles.Value;
                update_clumping = true;
                _settings_json["album_version_supports_angles"] = edit.AlbumVersionSupportsAngles.Value;
            }
            if (edit.AlbumVersionExtractFromAlbumTitleTag != null && edit.AlbumVersionExtractFromAlbumTitleTag.Value != AlbumVersionExtractFromAlbumTitleTag)
            {
                AlbumVersionExtractFromAlbumTitleTag = edit.AlbumVersionExtractFromAlbumTitleTag.Value;
                update_clumping = true;
                _settings_json["album_version_extract_from_album_title_tag"] = edit.AlbumVersionExtractFromAlbumTitleTag.Value;
            }
            if (edit.AlbumVersionExtractFromVersionTag != null && edit.AlbumVersionExtractFromVersionTag.Value != AlbumVersionExtractFromVersionTag)
            {
                AlbumVersionExtractFromVersionTag = edit.AlbumVersionExtractFromVersionTag.Value;
                update_clumping = true;
                _settings_json["album_version_extract_from_version_tag"] = edit.AlbumVersionExtractFromVersionTag.Value;
            }
            if (edit.AlbumVersionExtractFromPaths != null && edit.AlbumVersionExtractFromPaths.Value != AlbumVersionExtractFromPaths)
            {
                AlbumVersionExtractFromPaths = edit.AlbumVersionExtractFromPaths.Value;
                update_clumping = true;
                _settings_json["album_version_extract_from_path"] = edit.AlbumVersionExtractFromPaths.Value;
            }

            if (edit.ArtistTagDelimiters != null && edit.ArtistTagDelimiters != ArtistTagDelimiters)
            {
                ArtistTagDelimiters = edit.ArtistTagDelimiters;
                update_clumping = true;
                _settings_json["artist_tag_delimiters"] = edit.ArtistTagDelimiters;
            }
            if (edit.GenreTagDelimiters != null && edit.GenreTagDelimiters != GenreTagDelimiters)
            {
                GenreTagDelimiters = edit.GenreTagDelimiters;
                update_clumping = true;
                _settings_json["genre_tag_delimiters"] = edit.GenreTagDelimiters;
            }

            // The chained assignment stores the incremented value in both the public field and the
            // document, so the saved counter matches the one Spin will stamp.
            if (spin_tracks)
            {
                _settings_json["track_settings_seq"] = TrackSettingsSeq = TrackSettingsSeq + 1;
            }
            // Example: with AlbumSettingsSeq at 3, changing both the album title and the country
            // in one Edit raises it to 4, not 5, in the field and in the document.
            if (update_albums)
            {
                _settings_json["album_settings_seq"] = AlbumSettingsSeq = AlbumSettingsSeq + 1;
            }
            if (update_performers)
            {
                _settings_json["performer_settings_seq"] = PerformerSettingsSeq = PerformerSettingsSeq + 1;
            }
            if (update_clumping)
            {
                _settings_json["clumping_settings_seq"] = ClumpingSettingsSeq = ClumpingSettingsSeq + 1;
            }
            if (update_compute)
            {
                _settings_json["compute_settings_seq"] = ComputeSettingsSeq = ComputeSettingsSeq + 1;
            }

            // Entities are marked after the counters are raised, so the new numbers are already in
            // place when the marks are made. Each collection is copied with ToList first, so the
            // loop runs over a snapshot that is unaffected if the collection changes while
            // marking.
            if (update_performers)
            {
                foreach (var performer in _library.Performers.ToList())
                {
                    _library.Env.Dirty(performer, false, DirtyFlag.Load);
                }
            }
            if (update_albums)
            {
                foreach (var album in _library.Albums.ToList())
                {
                    _library.Env.Dirty(album, false, DirtyFlag.Load);
                }
            }
            // Tracks carry the track, clumping and compute counters, so any of those three flags
            // reaches every track.
            if ( spin_tracks || update_clumping || update_compute )
            {
                foreach (var track in _library.Tracks.ToList())
                {
                    _library.Env.Dirty(track, false, DirtyFlag.Load);
                }
            }

            // Saves the document with the new values and counters and rebuilds the derived
            // objects, so delimiter and album-version changes take effect.
            _Update();
            Debug.WriteTrace("[library/settings] edited library settings to {0}", _settings_json);
            if ( spin_tracks )
            {
                Debug.WriteTrace("[library/settings] recomputing tracks");
            }
            if ( update_clumping )
            {
                Debug.WriteTrace("[library/settings] recomputing clumping");
            }
            if (update_albums)
            {
                Debug.WriteTrace("[library/settings] recomputing albums");
            }
            if (update_performers)
            {
                Debug.WriteTrace("[library/settings] recomputing performers");
            }
        }

        /// <summary>
        /// Keeps one background operation alive while progress shows work outstanding: it is begun
        /// when Total is non-zero and none exists, flagged for an update while it exists, and ended
        /// once Total reaches zero. The update itself is deferred to EndMutation. Settle runs
        /// before Total is read, so the check sees the settled counts.
        /// </summary>
        void UpdateStatus()
        {
            _progress.Settle();
            if ( _progress.Total != 0 )
            {
                if (_bgop == null)
                {
                    // The operation is created with the current total and completed counts, so it
                    // needs no immediate update.
                    _bgop = _library.State.BackgroundWork.BeginBackgroundOperation("applying_library_settings", _progress.Total, _progress.Completed);
                }
                else
                {
                    _needs_bgop_update = true;
                }
            }
            else
            {
                // Ending also clears the pending-update flag, so EndMutation never updates an
                // operation that has been ended.
                if ( _bgop != null )
                {
                    _library.State.BackgroundWork.EndBackgroundOperation(_bgop);
                    _needs_bgop_update = false;
                    _bgop = null;
                }
            }
        }
        /// <summary>
        /// The running background operation, or null when no settings work is outstanding.
        /// </summary>
        BackgroundOperation _bgop;
        /// <summary>
        /// Set by UpdateStatus when counts may have moved while an operation exists; EndMutation
        /// pushes them to _bgop and clears it.
        /// </summary>
        bool _needs_bgop_update;

        /// <summary>
        /// Per-track flags for the three kinds of pending work. It is a struct, so a value taken
        /// from _tracks is a copy and every change must be written back with _tracks[track] = work.
        /// </summary>
        struct TrackWork
        {
            public bool UpdateClumping;
            public bool UpdateCompute;
            public bool UpdateTrack;
        }

        /// <summary>
        /// Queues compute work for a track, creating a map entry when there is none. It does not
        /// call UpdateStatus as AddAlbum does; the status is refreshed when Spin runs from
        /// EndMutation.
        /// </summary>
        public void AddComputeTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                work = new TrackWork();
            }
            // Returning early for a track already queued for compute keeps a duplicate Add from
            // charging progress twice.
            if (work.UpdateCompute)
            {
                return;
            }
            work.UpdateCompute = true;
            // Written back because work is a copy of the struct.
            _tracks[track] = work;
            _progress.Charge();
            _dirty = true;
        }

        /// <summary>
        /// Withdraws a pending compute request. Nothing happens if the track has no entry or its
        /// compute flag is clear, so an unmatched Remove never refunds progress. The entry is
        /// dropped once all three flags are clear, otherwise the updated copy is stored back.
        /// </summary>
        public void RemoveComputeTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                return;
            }
            if ( !work.UpdateCompute )
            {
                return;
            }
            work.UpdateCompute = false;
            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
            {
                _tracks.Remove(track);
            }
            else
            {
                _tracks[track] = work;
            }
            _progress.Refund();
            _dirty = true;
        }

        /// <summary>
        /// Same pattern as AddComputeTrack for the clumping flag: one Charge per track while the
        /// flag is pending.
        /// </summary>
        public void AddClumpingTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                work = new TrackWork();
            }
            if (work.UpdateClumping)
            {
                return;
            }
            work.UpdateClumping = true;
            _tracks[track] = work;
            _progress.Charge();
            _dirty = true;
        }

        /// <summary>
        /// Same pattern as RemoveComputeTrack for the clumping flag; the entry survives while
        /// compute or track work is still pending.
        /// </summary>
        public void RemoveClumpingTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                return;
            }
            if (!work.UpdateClumping)
            {
                return;
            }
            work.UpdateClumping = false;
            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
            {
                _tracks.Remove(track);
            }
            else
            {
                _tracks[track] = work;
            }
            _progress.Refund();
            _dirty = true;
        }

        /// <summary>
        /// Same pattern as AddComputeTrack for the track-settings flag.
        /// </summary>
        public void AddTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                work = new TrackWork();
            }
            if (work.UpdateTrack)
            {
                return;
            }
            work.UpdateTrack = true;
            _tracks[track] = work;
            _progress.Charge();
            _dirty = true;
        }

        /// <summary>
        /// Same pattern as RemoveComputeTrack for the track-settings flag.
        /// </summary>
        public void RemoveTrack(LibraryTrack track)
        {
            TrackWork work;
            if (!_tracks.TryGetValue(track, out work))
            {
                return;
            }
            if (!work.UpdateTrack)
            {
                return;
            }
            work.UpdateTrack = false;
            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
            {
                _tracks.Remove(track);
            }
            else
            {
                _tracks[track] = work;
            }
            _progress.Refund();
            _dirty = true;
        }

        /// <summary>
        /// Runs Spin at the end of a mutation when queued work changed or a posted callback found
        /// work left, then forwards pending progress to the background operation. The order
        /// matters: Spin ends in UpdateStatus, which may raise _needs_bgop_update, and the check
        /// below forwards it in the same call.
        /// </summary>
        public void EndMutation()
        {
            if (_dirty)
            {
                // Cleared before Spin, so only the posted callback or a later Add or Remove can
                // set it again.
                _dirty = false;
                Spin();
            }
            if (_needs_bgop_update)
            {
                _needs_bgop_update = false;
                // _bgop is non-null here: the flag is set only while an operation exists and is
                // cleared when one ends.
                _bgop.Update(_progress.Total, _progress.Completed);
            }
        }

        /// <summary>
        /// Processes one bounded batch, choosing a single category per call: tracks first, albums
        /// once no track work is left, then performers. Each batch takes at most five queued
        /// entries, removes them from the queue, stamps the matching database row with the current
        /// counter, credits progress, and hands the row to the library's update method. Afterwards
        /// it refreshes the status and posts a check that re-arms _dirty while anything is still
        /// queued.
        /// </summary>
        public void Spin()
        {
            if ( _tracks.Count > 0 )
            {
                // Five entries are copied with ToList because processing removes entries from
                // _tracks, and removing from a dictionary while enumerating it directly would
                // throw.
                foreach ( var kvp in _tracks.Take(5).ToList() )
                {
                    // Work is grouped by album: every track of the same album with pending work is
                    // handled in this pass, so one batch may cover more than five tracks. For
                    // example, five queued tracks from a twelve-track album whose tracks are all
                    // queued lead to all twelve rows being updated.
                    foreach ( var otrack in kvp.Key.Album.Tracks )
                    {
                        TrackWork work;
                        // Looking each sibling up again skips tracks already handled through an
                        // earlier key of the same batch.
                        if (_tracks.TryGetValue(otrack, out work))
                        {
                            MusicDb.LocalTrack table;
                            // A queued track without a local row aborts the call with an
                            // exception; that track stays queued while those handled before it in
                            // the call stay removed.
                            if (!_library.Database.TryGetValue(TinySooid.Get(otrack.TrackId), out table, true))
                            {
                                throw new InvalidOperationException();
                            }
                            // The entry is removed before the row is updated, so it is gone from
                            // the queue even if UpdateTrack throws.
                            _tracks.Remove(otrack);
                            // Each set flag earns one Credit, matching the one Charge it received
                            // when queued.
                            if (work.UpdateTrack)
                            {
                                table.TrackSettingsSeq = TrackSettingsSeq;
                                _progress.Credit();
                            }
                            // Clumping and compute work change more than the counter: clumping
                            // zeroes ClumpingVersion, and compute sets EffectiveComputeVersion and
                            // EffectiveComputeHash to null.
                            if (work.UpdateClumping)
                            {
                                table.ClumpingSettingsSeq = ClumpingSettingsSeq;
                                table.ClumpingVersion = 0;
                                _progress.Credit();
                            }
                            if (work.UpdateCompute)
                            {
                                table.ComputeSettingsSeq = ComputeSettingsSeq;
                                table.EffectiveComputeVersion = null;
                                table.EffectiveComputeHash = null;
                                _progress.Credit();
                            }
                            // A single UpdateTrack call carries every field stamped above,
                            // whichever flags were set.
                            _library.UpdateTrack(table, null, null);
                        }
                    }
                }
            }
            else if ( _albums.Count > 0 )
            {
                // Each album is removed from the set before its row is fetched, so an album whose
                // row is missing is already dequeued when the exception is thrown.
                foreach ( var album in _albums.Take(5).ToList() )
                {
                    _albums.Remove(album);
                    MusicDb.LocalAlbum table;
                    if (!_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out table, true))
                    {
                        throw new InvalidOperationException();
                    }
                    Debug.WriteDebug("[library/settings] updating album {0} [{1} => {2}] HasReferences={3}", album, album._library_settings_album_seq, AlbumSettingsSeq, album.HasReferences);
                    // Stamps the album counter, so the row records the settings sequence it was
                    // processed under.
                    table.AlbumSettingsSeq = AlbumSettingsSeq;
                    _progress.Credit();
                    _library.UpdateAlbum(table, null, null);
                }
            }
            else if ( _performers.Count > 0 )
            {
                // Performers are looked up first as a local row, then as metadata; if neither
                // exists nothing is updated, yet progress is still credited so the counts drain.
                // No counter is written to the row here, unlike tracks and albums.
                foreach ( var performer in _performers.Take(5).ToList() )
                {
                    _performers.Remove(performer);
                    var id = TinySooid.Get(performer.PerformerId);
                    MusicDb.LocalPerformer table;
                    Eldelin.Msg.Metadata.Performer meta;
                    if (_library.Database.TryGetValue(id, out table, true))
                    {
                        _library.UpdatePerformer(table, null, null, true);
                    }
                    else if ( _library.Database.TryGetValue(id, out meta, true) )
                    {
                        _library.UpdatePerformer(null, meta, null, true);
                    }
                    Debug.WriteDebug("[library/settings] updating performer {0}", performer);
                    _progress.Credit();
                }
            }
            // Refreshes the background operation after the batch's credits, ending it when nothing
            // is left.
            UpdateStatus();
            // do *not* post this mutation again synchronously, it will
            // be triggered via the mutation token.
            CallingThread.Current.Post(() =>
            {
                // The posted check only re-arms _dirty; the next batch runs in a later
                // EndMutation, so a long backlog is worked off a batch at a time across mutations.
                if (_tracks.Count > 0 || _albums.Count > 0 || _performers.Count > 0)
                {
                    _dirty = true;
                }
            });
        }

        /// <summary>
        /// Queues an album. HashSet.Add returns false for an album already queued, so a duplicate
        /// neither charges progress nor marks dirty. The status is refreshed at once, which may
        /// begin the background operation.
        /// </summary>
        public void AddAlbum(LibraryAlbum album)
        {
            if (_albums.Add(album))
            {
                _dirty = true;
                _progress.Charge();
                UpdateStatus();
            }
        }

        /// <summary>
        /// Withdraws a queued album with a Refund; removing an album that is not queued changes
        /// nothing.
        /// </summary>
        public void RemoveAlbum(LibraryAlbum album)
        {
            if (_albums.Remove(album))
            {
                _dirty = true;
                _progress.Refund();
                UpdateStatus();
            }
        }

        /// <summary>
        /// Same pattern as AddAlbum for performers, with duplicates ignored by the set.
        /// </summary>
        public void AddPerformer(LibraryPerformer performer)
        {
            if ( _performers.Add(performer) )
            {
                _dirty = true;
                _progress.Charge();
                UpdateStatus();
            }
        }

        /// <summary>
        /// Same pattern as RemoveAlbum for performers.
        /// </summary>
        public void RemovePerformer(LibraryPerformer performer)
        {
            if (_performers.Remove(performer))
            {
                _dirty = true;
                _progress.Refund();
                UpdateStatus();
            }
        }

        /// <summary>
        /// Returns a new snapshot of every editable setting on each read, so later edits do not
        /// change an object already returned. The counters, derived objects and pending work are
        /// not included.
        /// </summary>
        public LibrarySettingsInfo EditInfo
        {
            get
            {
                return new LibrarySettingsInfo
                {
                    UseMetadataGenres = UseMetadataGenres,
                    UseLocalGenres = UseLocalGenres,
                    AlbumPreferLocalTitle = AlbumPreferLocalTitle,
                    AlbumPreferLocalOriginalReleaseDate = AlbumPreferLocalOriginalReleaseDate,
                    AlbumPreferLocalReleaseDate = AlbumPreferLocalReleaseDate,
                    AlbumPreferLocalLabels = AlbumPreferLocalLabels,
                    AlbumPreferLocalMainImage = AlbumPreferLocalMainImage,
                    AlbumPreferLocalProductCode = AlbumPreferLocalProductCode,
                    AlbumPreferLocalCatalogNumber = AlbumPreferLocalCatalogNumber,
                    AlbumPreferLocalCountry = AlbumPreferLocalCountry,
                    AlbumPreferLocalPerformedBy = AlbumPreferLocalPerformedBy,
                    AlbumPreferLocalPerformanceGrouping = AlbumPreferLocalPerformanceGrouping,
                    DiscPreferLocalTitle = DiscPreferLocalTitle,
                    DiscPreferLocalReleaseDate = DiscPreferLocalReleaseDate,
                    DiscPreferLocalImage = DiscPreferLocalImage,
                    TrackPreferLocalTitle = TrackPreferLocalTitle,
                    TrackPreferLocalPerformanceStartDate = TrackPreferLocalPerformanceStartDate,
                    TrackPreferLocalPerformanceEndDate = TrackPreferLocalPerformanceEndDate,
                    TrackPreferLocalPerformanceLocation = TrackPreferLocalPerformanceLocation,
                    TrackPreferLocalTrackNumber = TrackPreferLocalTrackNumber,
                    TrackPreferLocalMediaNumber = TrackPreferLocalMediaNumber,
                    TrackPreferLocalMainPerformerCredits = TrackPreferLocalMainPerformerCredits,
                    TrackPreferLocalComposerCredits = TrackPreferLocalComposerCredits,
                    TrackPreferLocalProductionCredits = TrackPreferLocalProductionCredits,
                    TrackPreferLocalPerformerCredits = TrackPreferLocalPerformerCredits,
                    TrackPreferLocalEnsembleCredits = TrackPreferLocalEnsembleCredits,
                    TrackPreferLocalConductorCredits = TrackPreferLocalConductorCredits,
                    TrackPreferLocalIsLive = TrackPreferLocalIsLive,
                    TrackPreferLocalLyrics = TrackPreferLocalLyrics,
                    TrackPreferLocalLRC = TrackPreferLocalLRC,
                    TrackImportDateBehavior = TrackImportDateBehavior,
                    TrackImportDateUseImportDateTag = TrackImportDateUseImportDateTag,
                    TrackUseReplayGainTags = TrackUseReplayGainTags,
                    TrackPreferReplayGainTags = TrackPreferReplayGainTags,
                    AlbumVersionSupportsParens = AlbumVersionSupportsParens,
                    AlbumVersionSupportsBrackets = AlbumVersionSupportsBrackets,
                    AlbumVersionSupportsBraces = AlbumVersionSupportsBraces,
                    AlbumVersionSupportsAngles = AlbumVersionSupportsAngles,
                    AlbumVersionExtractFromAlbumTitleTag = AlbumVersionExtractFromAlbumTitleTag,
                    AlbumVersionExtractFromVersionTag = AlbumVersionExtractFromVersionTag,
                    AlbumVersionExtractFromPaths = AlbumVersionExtractFromPaths,
                    ArtistTagDelimiters = ArtistTagDelimiters,
                    GenreTagDelimiters = GenreTagDelimiters
                };
            }
        }
    }
}
