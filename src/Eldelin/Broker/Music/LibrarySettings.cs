/*
 * Holds the library-wide tagging and metadata preferences, stores them as one versioned JSON
 * dictionary in the library database, and spreads the effect of a change across the library in
 * small batches. The constructor starts from built-in defaults, overlays the stored values when
 * the stored version matches, and builds the derived tag-splitting and album-version settings in
 * _Update. Edit applies a partial change: it records each changed key, bumps the sequence counter
 * of every affected category, marks the affected performers, albums or tracks dirty, and saves. A
 * separate queue of tracks, albums and performers, filled by the Add and Remove methods, is
 * drained by Spin a batch at a time when EndMutation finds the queue dirty, and progress is
 * reported through one background operation that exists only while queued units remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex;
using Eldelin.JSONExtensions;
using Base;
using Eldelin.Core.OrderedCache;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Every public preference has a private setter, so after construction it changes only through
    /// Edit, which keeps the property, its JSON key and the matching sequence counter in step.
    /// Consumers read the properties and the two derived settings objects; they never see the JSON
    /// dictionary.
    /// </summary>
    public class LibrarySettings
    {
        /// <summary>
        /// Owning library; supplies the database used to load, save and fetch records, the entity
        /// collections that Edit marks dirty, and the background-work service used for progress.
        /// </summary>
        readonly Library _library;

        /// <summary>
        /// Persisted form of the settings. It holds "version", the five sequence counters and every
        /// preference key Edit has changed, and it is written whole to the database by _Update when
        /// saving is requested.
        /// </summary>
        JDictionary    _settings_json;
        /// <summary>
        /// Set whenever queued work is added, removed or still pending after a batch; EndMutation
        /// clears it and runs Spin, so at most one batch runs per EndMutation call.
        /// </summary>
        bool            _dirty;
        /// <summary>
        /// Counters bumped by Edit when a setting in their category changes. Spin copies the
        /// current value onto each queued database record, so a record whose stored value is behind
        /// the counter has not been reprocessed since the last change.
        /// </summary>
        public int         TrackSettingsSeq;
        public int         AlbumSettingsSeq;
        public int         PerformerSettingsSeq;
        public int         ClumpingSettingsSeq;
        public int         ComputeSettingsSeq;

        /// <summary>
        /// Stored settings are read only when their "version" equals this value; a stored
        /// dictionary with any other version is replaced by a fresh one holding only the defaults.
        /// </summary>
        const int SettingsVersion = 1;

        /// <summary>
        /// Album-level preferences. All but AlbumPreferLocalPerformanceGrouping bump
        /// AlbumSettingsSeq when edited; that one bumps ComputeSettingsSeq instead.
        /// </summary>
        public bool AlbumPreferLocalCatalogNumber                       { get; private set; }
        public bool AlbumPreferLocalCountry                             { get; private set; }
        public bool AlbumPreferLocalLabels                              { get; private set; }
        /// <summary>
        /// A string rather than a flag, defaulting to "best"; Edit accepts any non-null string that
        /// differs from the current one.
        /// </summary>
        public string AlbumPreferLocalMainImage                         { get; private set; }
        public bool AlbumPreferLocalOriginalReleaseDate                  { get; private set; }
        public bool AlbumPreferLocalPerformedBy                         { get; private set; }
        public bool AlbumPreferLocalPerformanceGrouping                 { get; private set; }
        public bool AlbumPreferLocalProductCode                         { get; private set; }
        public bool AlbumPreferLocalReleaseDate                         { get; private set; }
        public bool AlbumPreferLocalTitle                               { get; private set; }
        /// <summary>
        /// Units of queued work. Each flag a track gains counts one unit, each queued album or
        /// performer counts one, and a removal before processing only lowers the total.
        /// </summary>
        int _q_total;
        /// <summary>
        /// Units processed by Spin. UpdateStatus resets both counters to 0 as soon as they become
        /// equal, so the pair describes only the batch of work currently outstanding.
        /// </summary>
        int _q_completed;
        /// <summary>
        /// Background operation that reports progress; non-null only while _q_total is non-zero as
        /// of the last UpdateStatus call.
        /// </summary>
        BackgroundOperation _bgop;
        /// <summary>
        /// Set when the counters change while _bgop already exists; EndMutation pushes the new
        /// counts to _bgop and clears it.
        /// </summary>
        bool _needs_bgop_update;

        /// <summary>
        /// Genre source switches. A change to either bumps both AlbumSettingsSeq and
        /// PerformerSettingsSeq and marks all albums and performers dirty.
        /// </summary>
        public bool UseMetadataGenres                       { get; private set; }
        public bool UseLocalGenres                          { get; private set; }
        /// <summary>
        /// Track-level preferences. Each bumps TrackSettingsSeq when edited, except
        /// TrackImportDateUseImportDateTag, which bumps ClumpingSettingsSeq.
        /// </summary>
        public bool TrackPreferLocalTitle                   { get; private set; }
        public bool TrackPreferLocalTrackNumber             { get; private set; }
        public bool TrackPreferLocalMediaNumber             { get; private set; }
        public bool TrackPreferLocalPerformanceStartDate    { get; private set; }
        public bool TrackPreferLocalPerformanceEndDate      { get; private set; }
        public bool TrackPreferLocalPerformanceLocation     { get; private set; }
        /// <summary>
        /// Credit preferences are strings defaulting to "metadata"; any non-null value that differs
        /// is accepted by Edit.
        /// </summary>
        public string TrackPreferLocalMainPerformerCredits  { get; private set; }
        public string TrackPreferLocalComposerCredits       { get; private set; }
        public string TrackPreferLocalProductionCredits     { get; private set; }
        public string TrackPreferLocalPerformerCredits      { get; private set; }
        public string TrackPreferLocalEnsembleCredits  { get; private set; }
        public string TrackPreferLocalConductorCredits { get; private set; }
        public bool TrackPreferLocalIsLive                  { get; private set; }
        public bool TrackPreferLocalLyrics                      { get; private set; }
        public bool TrackPreferLocalLRC                         { get; private set; }
        /// <summary>
        /// Defaults to "zalsabex_import_time"; grouped with the track settings, so a change bumps
        /// TrackSettingsSeq.
        /// </summary>
        public string TrackImportDateBehavior                   { get; private set; }
        public bool TrackImportDateUseImportDateTag             { get; private set; }
        public bool TrackUseReplayGainTags                      { get; private set; }
        public bool TrackPreferReplayGainTags                   { get; private set; }

        /// <summary>
        /// Derived by _Update from ArtistTagDelimiters and GenreTagDelimiters and replaced as a new
        /// object on every _Update call rather than modified in place.
        /// </summary>
        public MusicTagsSettings MusicTagsSettings              { get; private set; }
        /// <summary>
        /// Album-version options. Every one bumps ClumpingSettingsSeq when edited and is copied
        /// into AlbumVersionMungeSettings by _Update.
        /// </summary>
        public bool AlbumVersionSupportsParens                  { get; private set; }
        public bool AlbumVersionSupportsBrackets                { get; private set; }
        public bool AlbumVersionSupportsBraces                  { get; private set; }
        public bool AlbumVersionSupportsAngles                  { get; private set; }
        public bool AlbumVersionExtractFromAlbumTitleTag        { get; private set; }
        public bool AlbumVersionExtractFromVersionTag           { get; private set; }
        public bool AlbumVersionExtractFromPaths                { get; private set; }
        /// <summary>
        /// Derived from the seven AlbumVersion flags above; rebuilt as a new object by each
        /// _Update.
        /// </summary>
        public AlbumVersionMungeSettings AlbumVersionMungeSettings { get; private set; }
        /// <summary>
        /// Space-separated lists of delimiter tokens; _Update splits them into the delimiter arrays
        /// of MusicTagsSettings. A change to either bumps ClumpingSettingsSeq.
        /// </summary>
        public string ArtistTagDelimiters                       { get; private set; }
        public string GenreTagDelimiters                        { get; private set; }

        /// <summary>
        /// Pending work for one queued track. Being a struct, a copy read from _tracks must be
        /// stored back after a flag changes or the change is lost.
        /// </summary>
        struct TrackWork
        {
            /// <summary>
            /// Each flag adds exactly one unit to _q_total when set and is counted once in
            /// _q_completed when Spin handles it.
            /// </summary>
            public bool UpdateClumping;
            public bool UpdateCompute;
            public bool UpdateTrack;
        }

        /// <summary>
        /// Tracks with at least one pending flag; the Remove methods delete an entry as soon as all
        /// three flags are false.
        /// </summary>
        Dictionary<LibraryTrack, TrackWork> _tracks = new Dictionary<LibraryTrack, TrackWork>();
        /// <summary>
        /// Albums awaiting a new AlbumSettingsSeq stamp; a set, so queuing the same album twice
        /// counts once.
        /// </summary>
        HashSet<LibraryAlbum>     _albums = new HashSet<LibraryAlbum>();
        /// <summary>
        /// Performers awaiting an update; a set, so queuing the same performer twice counts once.
        /// </summary>
        HashSet<LibraryPerformer> _performers = new HashSet<LibraryPerformer>();

        /// <summary>
        /// Initialisation runs in three stages: built-in defaults, then the stored sequence
        /// counters if the stored version matches, then every stored preference key over the
        /// defaults. The derived settings are built at the end without saving.
        /// </summary>
        public LibrarySettings(Library library)
        {
            _library                        = library;

            // Counters start at 1 when nothing usable is stored.
            TrackSettingsSeq                = 1;
            AlbumSettingsSeq                = 1;
            PerformerSettingsSeq            = 1;
            ClumpingSettingsSeq             = 1;
            ComputeSettingsSeq              = 1;

            // Built-in defaults; each survives unless the settings dictionary supplies a value for
            // its key below.
            UseMetadataGenres               = true;
            UseLocalGenres                  = false;
            AlbumPreferLocalTitle           = false;
            AlbumPreferLocalOriginalReleaseDate 
                                            = false;
            AlbumPreferLocalReleaseDate     = false;
            AlbumPreferLocalLabels          = true;
            AlbumPreferLocalMainImage       = "best";
            AlbumPreferLocalProductCode     = true;
            AlbumPreferLocalCatalogNumber   = true;
            AlbumPreferLocalCountry         = true;
            AlbumPreferLocalPerformedBy     = false;
            AlbumPreferLocalPerformanceGrouping
                                            = false;
            TrackPreferLocalTitle           = false;
            TrackPreferLocalPerformanceStartDate           
                                            = false;
            TrackPreferLocalPerformanceEndDate           
                                            = false;
            TrackPreferLocalPerformanceLocation           
                                            = false;
            TrackPreferLocalTrackNumber     = false;
            TrackPreferLocalMediaNumber     = false;
            TrackPreferLocalMainPerformerCredits   
                                            = "metadata";
            TrackPreferLocalComposerCredits = "metadata";
            TrackPreferLocalProductionCredits = "metadata";
            TrackPreferLocalPerformerCredits = "metadata";
            TrackPreferLocalEnsembleCredits = "metadata";
            TrackPreferLocalConductorCredits = "metadata";
            TrackPreferLocalIsLive          = false;
            TrackPreferLocalLyrics          = false;
            TrackPreferLocalLRC             = false;
            TrackImportDateBehavior         = "zalsabex_import_time";
            TrackImportDateUseImportDateTag 
                                            = false;
            TrackUseReplayGainTags          = false;
            TrackPreferReplayGainTags       = false;
            AlbumVersionSupportsParens      = true;
            AlbumVersionSupportsBrackets    = true;
            AlbumVersionSupportsBraces      = true;
            AlbumVersionSupportsAngles      = true;
            AlbumVersionExtractFromAlbumTitleTag    = false;
            AlbumVersionExtractFromVersionTag       = true;
            AlbumVersionExtractFromPaths            = true;
            ArtistTagDelimiters             = ";";
            GenreTagDelimiters              = "; ,";

            // The version is read only when loading succeeded. A loaded dictionary whose version
            // differs is not used at all, so none of its preferences are read and the defaults
            // stay.
            if (_library.Database.TryLoadSettings(out _settings_json) && _settings_json.GetInt("version") == SettingsVersion)
            {
                // Each counter falls back to its default of 1 when the lookup yields null, so a
                // stored dictionary lacking a counter still loads.
                TrackSettingsSeq            = _settings_json.GetOptInt("track_settings_seq")
                                                ?? TrackSettingsSeq;
                AlbumSettingsSeq            = _settings_json.GetOptInt("album_settings_seq") 
                                                ?? AlbumSettingsSeq;
                PerformerSettingsSeq        = _settings_json.GetOptInt("performer_settings_seq")   
                                                ?? PerformerSettingsSeq;
                ClumpingSettingsSeq         = _settings_json.GetOptInt("clumping_settings_seq")
                                                ?? ClumpingSettingsSeq;
                ComputeSettingsSeq          = _settings_json.GetOptInt("compute_settings_seq")
                                                ?? ComputeSettingsSeq;
            }
            else
            {
                // Fresh dictionary with the current version and counters. It holds no preference
                // keys, so every lookup below keeps its default; it reaches the database only at
                // the first saving _Update, since the constructor passes save: false.
                _settings_json = new JDictionary {
                                                { "version", SettingsVersion },
                                                { "track_settings_seq", TrackSettingsSeq },
                                                { "album_settings_seq", AlbumSettingsSeq },
                                                { "performer_settings_seq", PerformerSettingsSeq },
                                                { "clumping_settings_seq", ClumpingSettingsSeq },
                                                { "compute_settings_seq", ComputeSettingsSeq }
                                              };
            }

            // Preference lookups run against whichever dictionary was chosen above; a null result
            // keeps the default assigned earlier.
            UseMetadataGenres               = _settings_json.GetOptBool("use_metadata_genres") 
                                                ?? UseMetadataGenres;
            UseLocalGenres                  = _settings_json.GetOptBool("use_local_genres") 
                                                ?? UseLocalGenres;
            AlbumPreferLocalTitle           = _settings_json.GetOptBool("album_prefer_local_title") 
                                                ?? AlbumPreferLocalTitle;
            AlbumPreferLocalOriginalReleaseDate   
                                            = _settings_json.GetOptBool("album_prefer_local_original_release_date") 
                                                ?? AlbumPreferLocalOriginalReleaseDate;
            AlbumPreferLocalReleaseDate     = _settings_json.GetOptBool("album_prefer_local_release_date") 
                                                ?? AlbumPreferLocalReleaseDate;
            AlbumPreferLocalLabels          = _settings_json.GetOptBool("album_prefer_local_labels") 
                                                ?? AlbumPreferLocalLabels;
            // One of the string-valued preferences; read with GetOptString rather than GetOptBool,
            // like the credit preferences and the delimiters.
            AlbumPreferLocalMainImage       = _settings_json.GetOptString("album_prefer_local_main_image") 
                                                ?? AlbumPreferLocalMainImage;
            AlbumPreferLocalProductCode     = _settings_json.GetOptBool("album_prefer_local_product_code") 
                                                ?? AlbumPreferLocalProductCode;
            AlbumPreferLocalCatalogNumber   = _settings_json.GetOptBool("album_prefer_local_catalog_number") 
                                                ?? AlbumPreferLocalCatalogNumber;
            AlbumPreferLocalCountry         = _settings_json.GetOptBool("album_prefer_local_country") 
                                                ?? AlbumPreferLocalCountry;
            AlbumPreferLocalPerformedBy     = _settings_json.GetOptBool("album_prefer_local_performed_by") 
                                                ?? AlbumPreferLocalPerformedBy;
            AlbumPreferLocalPerformanceGrouping   
                                            = _settings_json.GetOptBool("album_prefer_local_performance_grouping") 
                                                ?? AlbumPreferLocalPerformanceGrouping;
            TrackPreferLocalTitle           = _settings_json.GetOptBool("track_prefer_local_title") 
                                                ?? TrackPreferLocalTitle;
            TrackPreferLocalPerformanceStartDate
                                            = _settings_json.GetOptBool("track_prefer_local_performance_start_date") 
                                                ?? TrackPreferLocalPerformanceStartDate;
            TrackPreferLocalPerformanceEndDate
                                            = _settings_json.GetOptBool("track_prefer_local_performance_end_date") 
                                                ?? TrackPreferLocalPerformanceEndDate;
            TrackPreferLocalPerformanceLocation   
                                            = _settings_json.GetOptBool("track_prefer_local_performance_location") 
                                                ?? TrackPreferLocalPerformanceLocation;
            TrackPreferLocalTrackNumber     = _settings_json.GetOptBool("track_prefer_local_track_number") 
                                                ?? TrackPreferLocalTrackNumber;
            TrackPreferLocalMediaNumber     = _settings_json.GetOptBool("track_prefer_local_media_number") 
                                                ?? TrackPreferLocalMediaNumber;
            TrackPreferLocalMainPerformerCredits     
                                            = _settings_json.GetOptString("track_prefer_local_main_performer_credits") 
                                                ?? TrackPreferLocalMainPerformerCredits;
            TrackPreferLocalPerformerCredits = _settings_json.GetOptString("track_prefer_local_performer_credits") 
                                                ?? TrackPreferLocalPerformerCredits;
            TrackPreferLocalComposerCredits = _settings_json.GetOptString("track_prefer_local_composer_credits") 
                                                ?? TrackPreferLocalComposerCredits;
            TrackPreferLocalConductorCredits = _settings_json.GetOptString("track_prefer_local_conductor_credits") 
                                                ?? TrackPreferLocalConductorCredits;
            TrackPreferLocalEnsembleCredits = _settings_json.GetOptString("track_prefer_local_ensemble_credits") 
                                                ?? TrackPreferLocalEnsembleCredits;
            TrackPreferLocalProductionCredits = _settings_json.GetOptString("track_prefer_local_production_credits") 
                                                ?? TrackPreferLocalProductionCredits;
            TrackPreferLocalIsLive          = _settings_json.GetOptBool("track_prefer_local_is_live") 
                                                ?? TrackPreferLocalIsLive;
            TrackPreferLocalLyrics          = _settings_json.GetOptBool("track_prefer_local_lyrics") 
                                                ?? TrackPreferLocalLyrics;
            TrackPreferLocalLRC             = _settings_json.GetOptBool("track_prefer_local_lrc") 
                                                ?? TrackPreferLocalLRC;
            TrackImportDateBehavior         = _settings_json.GetOptString("track_import_date_behavior") 
                                                ?? TrackImportDateBehavior;
            TrackImportDateUseImportDateTag = _settings_json.GetOptBool("track_import_date_use_import_date_tag") 
                                                ?? TrackImportDateUseImportDateTag;
            TrackUseReplayGainTags          = _settings_json.GetOptBool("track_use_replaygain_tags") 
                                                ?? TrackUseReplayGainTags;
            TrackPreferReplayGainTags       = _settings_json.GetOptBool("track_prefer_replaygain_tags") 
                                                ?? TrackPreferReplayGainTags;
            AlbumVersionSupportsParens      = _settings_json.GetOptBool("album_version_supports_parens") 
                                                ?? AlbumVersionSupportsParens;
            AlbumVersionSupportsBrackets    = _settings_json.GetOptBool("album_version_supports_brackets") 
                                                ?? AlbumVersionSupportsBrackets;
            AlbumVersionSupportsBraces      = _settings_json.GetOptBool("album_version_supports_braces") 
                                                ?? AlbumVersionSupportsBraces;
            AlbumVersionSupportsAngles      = _settings_json.GetOptBool("album_version_supports_angles") 
                                                ?? AlbumVersionSupportsAngles;
            AlbumVersionExtractFromAlbumTitleTag    
                                            = _settings_json.GetOptBool("album_version_extract_from_album_title_tag") 
                                                ?? AlbumVersionExtractFromAlbumTitleTag;
            AlbumVersionExtractFromVersionTag   
                                            = _settings_json.GetOptBool("album_version_extract_from_version_tag") 
                                                ?? AlbumVersionExtractFromVersionTag;
            // The key is singular "album_version_extract_from_path" while the property is plural;
            // Edit writes the same singular key, and the two must stay identical or edits would
            // not survive a reload.
            AlbumVersionExtractFromPaths        
                                            = _settings_json.GetOptBool("album_version_extract_from_path") 
                                                ?? AlbumVersionExtractFromPaths;
            // Delimiter strings are stored as the raw space-separated text; splitting happens only
            // in _Update.
            ArtistTagDelimiters             = _settings_json.GetOptString("artist_tag_delimiters") 
                                                ?? ArtistTagDelimiters;
            GenreTagDelimiters              = _settings_json.GetOptString("genre_tag_delimiters") 
                                                ?? GenreTagDelimiters;
            // Builds the derived settings objects; save is false because nothing has changed
            // relative to what was loaded.
            _Update(save: false);
        }

        /// <summary>
        /// Rebuilds MusicTagsSettings and AlbumVersionMungeSettings from the current properties
        /// and, when save is true, writes the whole settings dictionary to the database. Edit calls
        /// it after every edit, changed or not.
        /// </summary>
        void _Update(bool save = true)
        {
            var musictagssettings = new MusicTagsSettings();
            // Splitting on spaces drops empty pieces and a newline is always appended. For the
            // default ";" this gives [";", "\n"]; for "; ," it gives [";", ",", "\n"]; an empty or
            // all-space string gives just ["\n"].
            musictagssettings.ArtistDelimiters
                                        = ArtistTagDelimiters.Split((char[])[' '], StringSplitOptions.RemoveEmptyEntries)
                                            .Concat(["\n"]).ToArray();
            // Same rule as the artist delimiters: the genre default "; ," becomes [";", ",",
            // "\n"], so a newline always separates genres even when the setting lists nothing.
            musictagssettings.GenreDelimiters
                                        = GenreTagDelimiters.Split((char[])[' '], StringSplitOptions.RemoveEmptyEntries)
                                            .Concat(["\n"]).ToArray();
            MusicTagsSettings           = musictagssettings;
            // Copies the seven album-version flags; a new object is built each time, so holders of
            // the previous object keep the old values.
            AlbumVersionMungeSettings   = new AlbumVersionMungeSettings
                                        {
                                            SupportsParens = AlbumVersionSupportsParens,
                                            SupportsBrackets = AlbumVersionSupportsBrackets,
                                            SupportsBraces = AlbumVersionSupportsBraces,
                                            SupportsAngles = AlbumVersionSupportsAngles,
                                            ExtractFromAlbumTitleTag = AlbumVersionExtractFromAlbumTitleTag,
                                            ExtractFromVersionTag = AlbumVersionExtractFromVersionTag,
                                            ExtractFromPaths = AlbumVersionExtractFromPaths
                                        };
            // Skipped only by the constructor.
            if (save)
                _library.Database.SaveSettings(_settings_json);
        }

        /// <summary>
        /// Applies a partial edit. A field left null is ignored, and a value equal to the current
        /// one changes nothing and bumps no counter. Each accepted change updates the property and
        /// its JSON key and flags its category; afterwards each flagged counter is incremented
        /// once, the affected entities are marked dirty, and the settings are saved.
        /// </summary>
        public void Edit(LibrarySettingsEdit edit)
        {
            // One flag per sequence counter; several changed fields of the same category still
            // bump that counter only once.
            bool album_changed = false;
            bool track_changed = false;
            bool clump_changed = false;
            bool performers_changed = false;
            bool compute_changed = false;

            // Pattern repeated for every field: null means "not part of this edit", and the
            // inequality check makes re-sending the current value a no-op.
            if (edit.UseMetadataGenres != null &&
                edit.UseMetadataGenres.Value != UseMetadataGenres)
            {
                UseMetadataGenres                   = edit.UseMetadataGenres.Value;
                album_changed                       = true;
                performers_changed                  = true;
                // Genre switches affect both albums and performers, so both flags are raised.
                _settings_json["use_metadata_genres"]  = edit.UseMetadataGenres.Value;
            }
            if (edit.UseLocalGenres != null &&
                edit.UseLocalGenres.Value != UseLocalGenres)
            {
                UseLocalGenres                      = edit.UseLocalGenres.Value;
                album_changed                       = true;
                performers_changed                  = true;
                _settings_json["use_local_genres"]  = edit.UseLocalGenres.Value;
            }
            if (edit.AlbumPreferLocalTitle != null &&
                edit.AlbumPreferLocalTitle.Value != AlbumPreferLocalTitle)
            {
                AlbumPreferLocalTitle               = edit.AlbumPreferLocalTitle.Value;
                album_changed                       =true;
                _settings_json["album_prefer_local_title"] = edit.AlbumPreferLocalTitle.Value;
            }
            if (edit.AlbumPreferLocalOriginalReleaseDate != null &&
                edit.AlbumPreferLocalOriginalReleaseDate.Value != AlbumPreferLocalOriginalReleaseDate)
            {
                AlbumPreferLocalOriginalReleaseDate = edit.AlbumPreferLocalOriginalReleaseDate.Value;
                album_changed                       = true;
                // Writes the property after it was updated, which holds the same value as the
                // edit.
                _settings_json["album_prefer_local_original_release_date"] = AlbumPreferLocalOriginalReleaseDate;
            }
            if (edit.AlbumPreferLocalReleaseDate != null &&
                edit.AlbumPreferLocalReleaseDate.Value != AlbumPreferLocalReleaseDate)
            {
                AlbumPreferLocalReleaseDate         = edit.AlbumPreferLocalReleaseDate.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_release_date"] = edit.AlbumPreferLocalReleaseDate.Value;
            }
            if (edit.AlbumPreferLocalLabels != null &&
                edit.AlbumPreferLocalLabels.Value != AlbumPreferLocalLabels)
            {
                AlbumPreferLocalLabels              = edit.AlbumPreferLocalLabels.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_labels"] = edit.AlbumPreferLocalLabels;
            }
            // String preferences use string inequality; any differing non-null string is accepted
            // as is.
            if (edit.AlbumPreferLocalMainImage != null &&
                edit.AlbumPreferLocalMainImage != AlbumPreferLocalMainImage)
            {
                AlbumPreferLocalMainImage           = edit.AlbumPreferLocalMainImage;
                album_changed                       = true;
                _settings_json["album_prefer_local_main_image"] = edit.AlbumPreferLocalMainImage;
            }
            if (edit.AlbumPreferLocalProductCode != null &&
                edit.AlbumPreferLocalProductCode.Value != AlbumPreferLocalProductCode)
            {
                AlbumPreferLocalProductCode         = edit.AlbumPreferLocalProductCode.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_product_code"] = edit.AlbumPreferLocalProductCode.Value;
            }
            if (edit.AlbumPreferLocalCatalogNumber != null &&
                edit.AlbumPreferLocalCatalogNumber.Value != AlbumPreferLocalCatalogNumber)
            {
                AlbumPreferLocalCatalogNumber       = edit.AlbumPreferLocalCatalogNumber.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_catalog_number"] = edit.AlbumPreferLocalCatalogNumber.Value;
            }
            if (edit.AlbumPreferLocalCountry != null &&
                edit.AlbumPreferLocalCountry.Value != AlbumPreferLocalCountry)
            {
                AlbumPreferLocalCountry             = edit.AlbumPreferLocalCountry.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_country"] = edit.AlbumPreferLocalCountry.Value;
            }
            if (edit.AlbumPreferLocalPerformedBy != null &&
                edit.AlbumPreferLocalPerformedBy.Value != AlbumPreferLocalPerformedBy)
            {
                AlbumPreferLocalPerformedBy         = edit.AlbumPreferLocalPerformedBy.Value;
                album_changed                       = true;
                _settings_json["album_prefer_local_performed_by"] = edit.AlbumPreferLocalPerformedBy.Value;
            }
            // The only album preference routed to ComputeSettingsSeq; with compute_changed set,
            // every track is marked dirty further down instead of every album.
            if (edit.AlbumPreferLocalPerformanceGrouping != null &&
                edit.AlbumPreferLocalPerformanceGrouping.Value != AlbumPreferLocalPerformanceGrouping)
            {
                AlbumPreferLocalPerformanceGrouping = edit.AlbumPreferLocalPerformanceGrouping.Value;
                compute_changed                     = true;
                _settings_json["album_prefer_local_performance_grouping"] = edit.AlbumPreferLocalPerformanceGrouping.Value;
            }
            // From here the track preferences follow; each raises track_changed, which bumps
            // TrackSettingsSeq and marks every track dirty.
            if (edit.TrackPreferLocalTitle != null &&
                edit.TrackPreferLocalTitle.Value != TrackPreferLocalTitle)
            {
                TrackPreferLocalTitle               = edit.TrackPreferLocalTitle.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_title"] = edit.TrackPreferLocalTitle.Value;
            }
            if (edit.TrackPreferLocalIsLive != null &&
                edit.TrackPreferLocalIsLive.Value != TrackPreferLocalIsLive)
            {
                TrackPreferLocalIsLive              = edit.TrackPreferLocalIsLive.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_is_live"] = edit.TrackPreferLocalIsLive.Value;
            }

            if (edit.TrackPreferLocalLyrics != null &&
                edit.TrackPreferLocalLyrics.Value != TrackPreferLocalLyrics)
            {
                TrackPreferLocalLyrics              = edit.TrackPreferLocalLyrics.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_lyrics"] = edit.TrackPreferLocalLyrics.Value;
            }

            if (edit.TrackPreferLocalLRC != null &&
                edit.TrackPreferLocalLRC.Value != TrackPreferLocalLRC)
            {
                TrackPreferLocalLRC                 = edit.TrackPreferLocalLRC.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_lrc"] = edit.TrackPreferLocalLRC.Value;
            }

            if (edit.TrackPreferLocalPerformanceStartDate != null &&
                edit.TrackPreferLocalPerformanceStartDate.Value != TrackPreferLocalPerformanceStartDate)
            {
                TrackPreferLocalPerformanceStartDate = edit.TrackPreferLocalPerformanceStartDate.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_performance_start_date"] = edit.TrackPreferLocalPerformanceStartDate.Value;
            }
            if (edit.TrackPreferLocalPerformanceEndDate != null &&
                edit.TrackPreferLocalPerformanceEndDate.Value != TrackPreferLocalPerformanceEndDate)
            {
                TrackPreferLocalPerformanceEndDate  = edit.TrackPreferLocalPerformanceEndDate.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_performance_end_date"] = edit.TrackPreferLocalPerformanceEndDate.Value;
            }
            if (edit.TrackPreferLocalPerformanceLocation != null &&
                edit.TrackPreferLocalPerformanceLocation.Value != TrackPreferLocalPerformanceLocation)
            {
                TrackPreferLocalPerformanceLocation = edit.TrackPreferLocalPerformanceLocation.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_performance_location"] = edit.TrackPreferLocalPerformanceLocation.Value;
            }
            if (edit.TrackPreferLocalTrackNumber != null &&
                edit.TrackPreferLocalTrackNumber.Value != TrackPreferLocalTrackNumber)
            {
                TrackPreferLocalTrackNumber         = edit.TrackPreferLocalTrackNumber.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_track_number"] = edit.TrackPreferLocalTrackNumber.Value;
            }
            if (edit.TrackPreferLocalMediaNumber != null &&
                edit.TrackPreferLocalMediaNumber.Value != TrackPreferLocalMediaNumber)
            {
                TrackPreferLocalMediaNumber         = edit.TrackPreferLocalMediaNumber.Value;
                track_changed                       = true;
                _settings_json["track_prefer_local_media_number"] = edit.TrackPreferLocalMediaNumber.Value;
            }

            // Credit preferences are strings and compared as strings, like
            // AlbumPreferLocalMainImage.
            if (edit.TrackPreferLocalMainPerformerCredits != null &&
                edit.TrackPreferLocalMainPerformerCredits != TrackPreferLocalMainPerformerCredits)
            {
                TrackPreferLocalMainPerformerCredits    = edit.TrackPreferLocalMainPerformerCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_main_performer_credits"] = edit.TrackPreferLocalMainPerformerCredits;
            }

            if (edit.TrackPreferLocalComposerCredits != null &&
                edit.TrackPreferLocalComposerCredits != TrackPreferLocalComposerCredits)
            {
                TrackPreferLocalComposerCredits         = edit.TrackPreferLocalComposerCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_composer_credits"] = edit.TrackPreferLocalComposerCredits;
            }

            if (edit.TrackPreferLocalConductorCredits != null &&
                edit.TrackPreferLocalConductorCredits != TrackPreferLocalConductorCredits)
            {
                TrackPreferLocalConductorCredits         = edit.TrackPreferLocalConductorCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_conductor_credits"] = edit.TrackPreferLocalConductorCredits;
            }
            if (edit.TrackPreferLocalEnsembleCredits != null &&
                edit.TrackPreferLocalEnsembleCredits != TrackPreferLocalEnsembleCredits)
            {
                TrackPreferLocalEnsembleCredits         = edit.TrackPreferLocalEnsembleCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_ensemble_credits"] = edit.TrackPreferLocalEnsembleCredits;
            }
            if (edit.TrackPreferLocalProductionCredits != null &&
                edit.TrackPreferLocalProductionCredits != TrackPreferLocalProductionCredits)
            {
                TrackPreferLocalProductionCredits       = edit.TrackPreferLocalProductionCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_production_credits"] = edit.TrackPreferLocalProductionCredits;
            }
            if (edit.TrackPreferLocalPerformerCredits != null &&
                edit.TrackPreferLocalPerformerCredits != TrackPreferLocalPerformerCredits)
            {
                TrackPreferLocalPerformerCredits        = edit.TrackPreferLocalPerformerCredits;
                track_changed                           = true;
                _settings_json["track_prefer_local_performer_credits"] = edit.TrackPreferLocalPerformerCredits;
            }

            if (edit.TrackUseReplayGainTags != null &&
                edit.TrackUseReplayGainTags.Value != TrackUseReplayGainTags)
            {
                TrackUseReplayGainTags          = edit.TrackUseReplayGainTags.Value;
                track_changed                   = true;
                _settings_json["track_use_replaygain_tags"] = edit.TrackUseReplayGainTags.Value;
            }

            if (edit.TrackPreferReplayGainTags != null &&
                edit.TrackPreferReplayGainTags.Value != TrackPreferReplayGainTags)
            {
                TrackPreferReplayGainTags       = edit.TrackPreferReplayGainTags.Value;
                track_changed                   = true;
                _settings_json["track_prefer_replaygain_tags"] = edit.TrackPreferReplayGainTags.Value;
            }

            // Grouped with the track settings, whereas the following import-date tag flag is
            // grouped with clumping.
            if (edit.TrackImportDateBehavior != null &&
                edit.TrackImportDateBehavior != TrackImportDateBehavior)
            {
                TrackImportDateBehavior         = edit.TrackImportDateBehavior;
                track_changed                   = true;
                _settings_json["track_import_date_behavior"] = edit.TrackImportDateBehavior;
            }

            // Raises clump_changed rather than track_changed, so ClumpingSettingsSeq moves instead
            // of TrackSettingsSeq.
            if (edit.TrackImportDateUseImportDateTag != null &&
                edit.TrackImportDateUseImportDateTag.Value != TrackImportDateUseImportDateTag)
            {
                TrackImportDateUseImportDateTag = edit.TrackImportDateUseImportDateTag.Value;
                clump_changed                   = true;
                _settings_json["track_import_date_use_import_date_tag"] = edit.TrackImportDateUseImportDateTag.Value;
            }

            // All album-version options raise clump_changed; the derived AlbumVersionMungeSettings
            // is rebuilt by the _Update call at the end.
            if (edit.AlbumVersionSupportsParens != null &&
                edit.AlbumVersionSupportsParens.Value != AlbumVersionSupportsParens)
            {
                AlbumVersionSupportsParens      = edit.AlbumVersionSupportsParens.Value;
                clump_changed                   = true;
                _settings_json["album_version_supports_parens"] = edit.AlbumVersionSupportsParens.Value;
            }
            if (edit.AlbumVersionSupportsBrackets != null &&
                edit.AlbumVersionSupportsBrackets.Value != AlbumVersionSupportsBrackets)
            {
                AlbumVersionSupportsBrackets    = edit.AlbumVersionSupportsBrackets.Value;
                clump_changed                   = true;
                _settings_json["album_version_supports_brackets"] = edit.AlbumVersionSupportsBrackets.Value;
            }
            if (edit.AlbumVersionSupportsBraces != null &&
                edit.AlbumVersionSupportsBraces.Value != AlbumVersionSupportsBraces)
            {
                AlbumVersionSupportsBraces      = edit.AlbumVersionSupportsBraces.Value;
                clump_changed                   = true;
                _settings_json["album_version_supports_braces"] = edit.AlbumVersionSupportsBraces.Value;
            }
            if (edit.AlbumVersionSupportsAngles != null &&
                edit.AlbumVersionSupportsAngles.Value != AlbumVersionSupportsAngles)
            {
                AlbumVersionSupportsAngles      = edit.AlbumVersionSupportsAngles.Value;
                clump_changed                   = true;
                _settings_json["album_version_supports_angles"] = edit.AlbumVersionSupportsAngles.Value;
            }
            if (edit.AlbumVersionExtractFromAlbumTitleTag != null &&
                edit.AlbumVersionExtractFromAlbumTitleTag.Value != AlbumVersionExtractFromAlbumTitleTag)
            {
                AlbumVersionExtractFromAlbumTitleTag    = edit.AlbumVersionExtractFromAlbumTitleTag.Value;
                clump_changed                           = true;
                _settings_json["album_version_extract_from_album_title_tag"] = edit.AlbumVersionExtractFromAlbumTitleTag.Value;
            }
            if (edit.AlbumVersionExtractFromVersionTag != null &&
                edit.AlbumVersionExtractFromVersionTag.Value != AlbumVersionExtractFromVersionTag)
            {
                AlbumVersionExtractFromVersionTag       = edit.AlbumVersionExtractFromVersionTag.Value;
                clump_changed                           = true;
                _settings_json["album_version_extract_from_version_tag"] = edit.AlbumVersionExtractFromVersionTag.Value;
            }
            if (edit.AlbumVersionExtractFromPaths != null &&
                edit.AlbumVersionExtractFromPaths.Value != AlbumVersionExtractFromPaths)
            {
                AlbumVersionExtractFromPaths            = edit.AlbumVersionExtractFromPaths.Value;
                clump_changed                           = true;
                _settings_json["album_version_extract_from_path"] = edit.AlbumVersionExtractFromPaths.Value;
            }
            // Delimiter changes also count as clumping; the new arrays appear in MusicTagsSettings
            // only after _Update runs below.
            if (edit.ArtistTagDelimiters != null &&
                edit.ArtistTagDelimiters != ArtistTagDelimiters)
            {
                ArtistTagDelimiters             = edit.ArtistTagDelimiters;
                clump_changed                   = true;
                _settings_json["artist_tag_delimiters"] = edit.ArtistTagDelimiters;
            }
            if (edit.GenreTagDelimiters != null &&
                edit.GenreTagDelimiters != GenreTagDelimiters)
            {
                GenreTagDelimiters              = edit.GenreTagDelimiters;
                clump_changed                   = true;
                _settings_json["genre_tag_delimiters"] = edit.GenreTagDelimiters;
            }

            // Pre-increment stores the new value in both the field and the dictionary. For
            // example, with TrackSettingsSeq at 3 and two track fields changed, the counter
            // becomes 4 and the key "track_settings_seq" holds 4.
            if (track_changed)
                _settings_json["track_settings_seq"] = ++TrackSettingsSeq;
            if (album_changed)
                _settings_json["album_settings_seq"] = ++AlbumSettingsSeq;
            if (performers_changed)
                _settings_json["performer_settings_seq"] = ++PerformerSettingsSeq;
            if (clump_changed)
                _settings_json["clumping_settings_seq"] = ++ClumpingSettingsSeq;
            if (compute_changed)
                _settings_json["compute_settings_seq"] = ++ComputeSettingsSeq;

            // Each loop enumerates a ToList copy, so the loop is unaffected if Dirty changes the
            // library's collection while it runs.
            if (performers_changed)
            {
                foreach (var performer in _library.Performers.ToList())
                    _library.Env.Dirty(performer, force: false, DirtyFlag.Load);
            }
            if (album_changed)
            {
                foreach (var album in _library.Albums.ToList())
                    _library.Env.Dirty(album, force: false, DirtyFlag.Load);
            }
            // Tracks are marked dirty for any of the three track-related categories; no
            // track-level distinction is made here between them.
            if (track_changed || clump_changed || compute_changed)
            {
                foreach (var track in _library.Tracks.ToList())
                    _library.Env.Dirty(track, force: false, DirtyFlag.Load);
            }

            // Saves even when nothing changed, and rebuilds the derived settings after the
            // counters and dirty marks are in place.
            _Update();

            // Logs the whole settings dictionary after the edit.
            Debug.WriteTrace("[library/settings] edited library settings to {0}", _settings_json.ToString());

            if (track_changed)
                Debug.WriteTrace("[library/settings] recomputing tracks");
            if (clump_changed)
                Debug.WriteTrace("[library/settings] recomputing clumping");
            if (album_changed)
                Debug.WriteTrace("[library/settings] recomputing albums");
            if (performers_changed)
                Debug.WriteTrace("[library/settings] recomputing performers");
        }
 
        /// <summary>
        /// Keeps the background operation in line with the counters: the operation begins when work
        /// first appears, is marked for an update while work remains, and ends once every queued
        /// unit is completed or removed.
        /// </summary>
        void UpdateStatus()
        {
            // Equal counters mean all outstanding work is done; resetting both to 0 starts the
            // next batch of work from a clean count, e.g. 4 of 4 completed becomes 0 of 0 and the
            // operation is ended below.
            if (_q_total == _q_completed)
            {
                _q_completed = _q_total = 0;
            }

            // Work remains: begin the operation with the current counts, or, if one is already
            // running, defer the new counts to EndMutation through _needs_bgop_update.
            if (_q_total != 0)
            {
                if (_bgop == null)
                {
                    _bgop = _library.State.BackgroundWork.BeginBackgroundOperation(
                                            "applying_library_settings",
                                            _q_total,
                                            _q_completed);
                }
                else
                    _needs_bgop_update = true;
                // Return so that a running operation is never ended while units remain.
                return;
            }
            // Reached only with both counters at 0; ending clears the pending-update flag so
            // EndMutation does not touch the released operation.
            if (_bgop != null)
            {
                _library.State.BackgroundWork.EndBackgroundOperation(_bgop);
                _needs_bgop_update = false;
                _bgop = null;
            }
        }

        /// <summary>
        /// Queues a track for the compute step. A track already queued for compute is left alone,
        /// so repeated calls add only one unit; the track's other pending flags are kept.
        /// </summary>
        public void AddComputeTrack(LibraryTrack track)
        {
            // Start from the existing entry, if any, so a track queued for several steps keeps a
            // single entry with several flags.
            if (!_tracks.TryGetValue(track, out TrackWork work))
                work = new TrackWork();

            // Returning here keeps _q_total from counting the same unit twice.
            if (work.UpdateCompute)
                return;

            work.UpdateCompute = true;

            // The struct copy must be written back for the new flag to be stored.
            _tracks[track] = work;

            // One unit per flag; Spin adds one to _q_completed for it when the track is processed.
            _q_total++;

            // No UpdateStatus call here; the background operation for track work is begun or
            // updated during the next Spin.
            _dirty = true;
        }

        /// <summary>
        /// Drops a pending compute step before it is processed. Nothing happens if the track is not
        /// queued or not queued for compute, so the total is never lowered for a unit that was not
        /// added.
        /// </summary>
        public void RemoveComputeTrack(LibraryTrack track)
        {
            if (!_tracks.TryGetValue(track, out TrackWork work))
                    return;

            if (!work.UpdateCompute)
                return;

            work.UpdateCompute = false;

            // The entry disappears once no flag remains, so _tracks.Count counts only tracks with
            // pending work; otherwise the changed copy is stored back.
            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
                _tracks.Remove(track);
            else
                _tracks[track] = work;

            // Only the total moves down: the unit is dropped from the queue, not completed.
            _q_total--;

            // Re-arms EndMutation so Spin runs and UpdateStatus sees the lowered total.
            _dirty = true;
        }

        /// <summary>
        /// Queues a track for the clumping step, under the same rules as AddComputeTrack: at most
        /// one unit per track for this flag, and other flags are kept.
        /// </summary>
        public void AddClumpingTrack(LibraryTrack track)
        {
            if (!_tracks.TryGetValue(track, out TrackWork work))
                work = new TrackWork();

            if (work.UpdateClumping)
                return;

            work.UpdateClumping = true;

            _tracks[track] = work;

            _q_total++;

            _dirty = true;
        }

        /// <summary>
        /// Drops a pending clumping step, under the same rules as RemoveComputeTrack.
        /// </summary>
        public void RemoveClumpingTrack(LibraryTrack track)
        {
            if (!_tracks.TryGetValue(track, out TrackWork work))
                    return;

            if (!work.UpdateClumping)
                return;

            work.UpdateClumping = false;

            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
                _tracks.Remove(track);
            else
                _tracks[track] = work;

            // Only the total is lowered, since the unit was never processed.
            _q_total--;
            _dirty = true;
        }
 
        /// <summary>
        /// Queues a track for the track-settings step; like the other two Add methods it counts one
        /// unit only the first time the flag is set.
        /// </summary>
        public void AddTrack(LibraryTrack track)
        {
            if (!_tracks.TryGetValue(track, out TrackWork work))
                work = new TrackWork();

            if (work.UpdateTrack)
                return;

            work.UpdateTrack = true;

            _tracks[track] = work;

            _q_total++;

            _dirty = true;
        }

        /// <summary>
        /// Drops a pending track-settings step; the entry is deleted once its last flag clears.
        /// </summary>
        public void RemoveTrack(LibraryTrack track)
        {
            if (!_tracks.TryGetValue(track, out TrackWork work))
                    return;

            if (!work.UpdateTrack)
                return;

            work.UpdateTrack = false;

            if (!work.UpdateCompute && !work.UpdateTrack && !work.UpdateClumping)
                _tracks.Remove(track);
            else
                _tracks[track] = work;

            // Only the total is lowered, since the unit was never processed.
            _q_total--;
            _dirty = true;
        }

        /// <summary>
        /// Drives the queue: when work was added, removed or left over, one Spin batch runs, then
        /// any deferred progress update is pushed to the background operation.
        /// </summary>
        public void EndMutation()
        {
            if (_dirty)
            {
                // Cleared before Spin so that only Spin's own posted check re-arms it for another
                // batch.
                _dirty = false;
                Spin();
            }
            // Checked after Spin because Spin's UpdateStatus call can set this flag. The flag is
            // only ever true while _bgop is non-null, since ending the operation clears it.
            if (_needs_bgop_update)
            {
                _needs_bgop_update = false;
                _bgop.Update(_q_total, _q_completed);
            }
        }
 
        /// <summary>
        /// Processes one batch from a single queue, with tracks first, then albums, then
        /// performers; a later queue is touched only when every earlier queue is empty. Each
        /// processed record is stamped with the current counter, counted as completed and handed to
        /// the library for an update, and the queue is re-armed afterwards if anything is left.
        /// </summary>
        public void Spin()
        {
            if (_tracks.Count > 0)
            {
                // Takes up to five entries, but each one pulls in its whole album. For example,
                // five queued tracks on one album with twelve queued tracks handle all twelve in
                // the first pass, and the remaining four passes find nothing left.
                foreach (var kvp in _tracks.Take(5).ToList())
                {
                    // Iterates the album's track list, not the queue snapshot, so tracks removed
                    // from _tracks in an earlier pass are skipped by the lookup below.
                    foreach (var album_track in kvp.Key.Album.Tracks)
                    {
                        // Tracks on the album without pending work are left untouched.
                        if (!_tracks.TryGetValue(album_track, out TrackWork work))
                            continue;

                        // A queued track must have a local database record; the removal comes
                        // after this lookup, so on the throw the track stays queued.
                        if (!_library.Database.TryGetValue(TinySooid.Get(album_track.TrackId), out MusicDb.LocalTrack dbtrack, load: true))
                            throw new InvalidOperationException();
                        // Removed before its flags are applied, working from the copy read above.
                        _tracks.Remove(album_track);

                        // Each set flag counts one completed unit, matching the unit its Add
                        // method added to _q_total.
                        if (work.UpdateTrack)
                        {
                            dbtrack.TrackSettingsSeq    = TrackSettingsSeq;
                            _q_completed++;
                        }
                        if (work.UpdateClumping)
                        {
                            dbtrack.ClumpingSettingsSeq = ClumpingSettingsSeq;
                            // The clumping version is reset to 0 together with the new clumping
                            // sequence number.
                            dbtrack.ClumpingVersion     = 0;
                            _q_completed++;
                        }
                        if (work.UpdateCompute)
                        {
                            dbtrack.ComputeSettingsSeq  = ComputeSettingsSeq;
                            // Stored compute version and hash are cleared together with the new
                            // compute sequence number.
                            dbtrack.EffectiveComputeVersion
                                                        = null;
                            dbtrack.EffectiveComputeHash 
                                                        = null;
                            _q_completed++;
                        }
                        // One update per track after all of its flags have been applied, however
                        // many were set.
                        _library.UpdateTrack(dbtrack, null, null);
                    }
                }
            }
            else if (_albums.Count > 0)
            {
                // Albums are processed only once no tracks are queued; up to five per call.
                foreach (var album in _albums.Take(5).ToList())
                {
                    // Removed first, so a throw on the lookup below leaves this album out of the
                    // queue while its unit stays counted in _q_total.
                    _albums.Remove(album);

                    // A queued album must have a local database record.
                    if (!_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out MusicDb.LocalAlbum dbalbum, load: true))
                        throw new InvalidOperationException();

                    Debug.WriteDebug("[library/settings] updating album {0} [{1} => {2}] HasReferences={3}",
                                        album,
                                        album._library_settings_album_seq,
                                        AlbumSettingsSeq,
                                        album.HasReferences);

                    // Only the album sequence is stamped here; the album is then handed to
                    // UpdateAlbum.
                    dbalbum.AlbumSettingsSeq    = AlbumSettingsSeq;
                    _q_completed++;
                    _library.UpdateAlbum(dbalbum, null, null);
                }
            }
            else if (_performers.Count > 0)
            {
                // Performers are processed only once both the track and album queues are empty; up
                // to five per call.
                foreach (var performer in _performers.Take(5).ToList())
                {
                    _performers.Remove(performer);

                    // One id is used for both lookups below.
                    System.Sooid id = TinySooid.Get(performer.PerformerId);

                    // A local record is preferred; otherwise a metadata performer with the same id
                    // is used, and if neither exists no update is made.
                    if (_library.Database.TryGetValue(id, out MusicDb.LocalPerformer dbperformer, load: true))
                        _library.UpdatePerformer(dbperformer, null, null, true);
                    else if (_library.Database.TryGetValue(id, out Eldelin.Msg.Metadata.Performer metadata_performer, load: true))
                        _library.UpdatePerformer(null, metadata_performer, null, true);

                    Debug.WriteDebug("[library/settings] updating performer {0}", performer);

                    // Counted as completed whether or not either record was found, so the counters
                    // still meet.
                    _q_completed++;
                }
            }

            // Ends the background operation if this batch finished the work; otherwise begins it
            // or marks it for an update in EndMutation.
            UpdateStatus();

            // The check is posted to the current thread rather than made inline; if any queue is
            // still non-empty the callback sets _dirty, so a later EndMutation runs the next batch
            // instead of this call draining everything at once.
            CallingThread.Current.Post(delegate
            {
                if (_tracks.Count > 0 || _albums.Count > 0 || _performers.Count > 0)
                    _dirty = true;
            });
        }

        /// <summary>
        /// Queues an album for re-stamping; a duplicate add changes nothing because HashSet.Add
        /// returns false.
        /// </summary>
        public void AddAlbum(LibraryAlbum album)
        {
            if (_albums.Add(album))
            {
                _dirty = true;
                _q_total++;
                // Unlike the track methods, album changes update the progress state immediately.
                UpdateStatus();
            }
        }

        /// <summary>
        /// Unqueues an album before processing; only an album actually in the queue lowers the
        /// total.
        /// </summary>
        public void RemoveAlbum(LibraryAlbum album)
        {
            if (_albums.Remove(album))
            {
                _dirty = true;
                _q_total--;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Queues a performer; a duplicate add changes nothing and counts no extra unit.
        /// </summary>
        public void AddPerformer(LibraryPerformer performer)
        {
            if (_performers.Add(performer))
            {
                _dirty = true;
                _q_total++;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Unqueues a performer before processing; only a performer actually in the queue lowers
        /// the total.
        /// </summary>
        public void RemovePerformer(LibraryPerformer performer)
        {
            if (_performers.Remove(performer))
            {
                _dirty = true;
                _q_total--;
                UpdateStatus();
            }
        }

        /// <summary>
        /// A new LibrarySettingsInfo on every read, holding the current values of the preference
        /// properties; later edits do not change an object already returned.
        /// </summary>
        public LibrarySettingsInfo EditInfo
        {
            get 
            {
                // The sequence counters and the derived settings objects are not included, only
                // the editable preferences.
                return new LibrarySettingsInfo {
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
