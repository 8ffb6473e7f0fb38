/*
 * Bridges the settings of a LibrarySettingsInfo to the Zendazo runtime through paired static
 * methods named property_get_x and property_set_x. Each getter casts the untyped target to
 * LibrarySettingsInfo, reads one property, boxes it as object and wraps it with
 * binding.MakeDynamic. Each setter runs the incoming Value through binding.CoerceValue with the
 * property's type, casts the result back and assigns it. Most settings coerce to bool. The credit,
 * delimiter, image and import-date-behavior settings coerce to string. The class holds no fields,
 * so calls can come in any order.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_LibrarySettingsInfo {

	/// <summary>
	/// A target that is not a LibrarySettingsInfo fails the cast with InvalidCastException. A null
	/// target passes the cast and then throws NullReferenceException on the property read.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_use_metadata_genres(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).UseMetadataGenres);
	}

	/// <summary>
	/// The (object) cast boxes a bool result. For the string-valued settings it is only an upcast.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_use_local_genres(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).UseLocalGenres);
	}

	/// <summary>
	/// This getter and its setter further down share the suffix track_use_replaygain_tags. The same
	/// pairing holds for every setting in the class.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_use_replaygain_tags(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackUseReplayGainTags);
	}

	/// <summary>
	/// Read on its own, apart from track_use_replaygain_tags. This getter neither reads nor
	/// combines the two flags.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_replaygain_tags(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferReplayGainTags);
	}

	/// <summary>
	/// Starts the track_prefer_local_* getters. Their setters show that some of these settings are
	/// bool and others are string.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_track_number(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalTrackNumber);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_title(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalTitle);
	}

	/// <summary>
	/// The setter for this setting coerces to string, not bool, so the value boxed here is a string
	/// reference and may be null.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_production_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalProductionCredits);
	}

	/// <summary>
	/// Performer credits are string-valued like production credits. The reference is passed to
	/// MakeDynamic as is, without any parsing here.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_performer_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformerCredits);
	}

	/// <summary>
	/// Start date, end date and location each have their own getter. Nothing here checks that the
	/// start and end settings agree.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_start_date(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceStartDate);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_location(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceLocation);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_end_date(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceEndDate);
	}

	/// <summary>
	/// Media number is a bool setting by its setter, even though the other track number setting
	/// sits beside it.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_media_number(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalMediaNumber);
	}

	/// <summary>
	/// Main performer credits are a separate string setting from performer credits. Reading one
	/// never touches the other.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_main_performer_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalMainPerformerCredits);
	}

	/// <summary>
	/// Lyrics and LRC are read as two separate flags, and this getter reads only
	/// TrackPreferLocalLyrics.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_lyrics(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalLyrics);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_lrc(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalLRC);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_is_live(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalIsLive);
	}

	/// <summary>
	/// Ensemble, conductor and composer credits are all string settings, each read by its own
	/// getter.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_prefer_local_ensemble_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalEnsembleCredits);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_conductor_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalConductorCredits);
	}

	public static Zendazo.Runtime.Value property_get_track_prefer_local_composer_credits(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalComposerCredits);
	}

	/// <summary>
	/// This is a bool setting. Its neighbour track_import_date_behavior is coerced as a string by
	/// its setter.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_import_date_use_import_date_tag(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackImportDateUseImportDateTag);
	}

	/// <summary>
	/// The behavior is returned as the stored string. No mapping to other values is done here.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_track_import_date_behavior(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackImportDateBehavior);
	}

	/// <summary>
	/// The delimiter string is returned whole. This getter does no splitting.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_genre_tag_delimiters(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).GenreTagDelimiters);
	}

	/// <summary>
	/// Starts the disc_prefer_local_* getters. Title and release date are bool settings, and image
	/// is string.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_disc_prefer_local_title(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalTitle);
	}

	public static Zendazo.Runtime.Value property_get_disc_prefer_local_release_date(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalReleaseDate);
	}

	/// <summary>
	/// Disc image is string-valued by its setter, unlike the two disc flags above it.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_disc_prefer_local_image(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalImage);
	}

	/// <summary>
	/// Artist delimiters are read the same way as genre delimiters, as one unsplit string.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_artist_tag_delimiters(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).ArtistTagDelimiters);
	}

	/// <summary>
	/// Each of the four album_version_supports_* getters reads one bool setting: parens, brackets,
	/// braces or angles.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_album_version_supports_parens(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsParens);
	}

	public static Zendazo.Runtime.Value property_get_album_version_supports_brackets(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsBrackets);
	}

	public static Zendazo.Runtime.Value property_get_album_version_supports_braces(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsBraces);
	}

	public static Zendazo.Runtime.Value property_get_album_version_supports_angles(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsAngles);
	}

	/// <summary>
	/// Each of the three album_version_extract_from_* getters reads its own flag. They are not
	/// combined here.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_album_version_extract_from_version_tag(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromVersionTag);
	}

	public static Zendazo.Runtime.Value property_get_album_version_extract_from_paths(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromPaths);
	}

	public static Zendazo.Runtime.Value property_get_album_version_extract_from_album_title_tag(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromAlbumTitleTag);
	}

	/// <summary>
	/// Starts the album_prefer_local_* getters. All are bool settings except main image.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_album_prefer_local_title(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalTitle);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_release_date(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalReleaseDate);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_product_code(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalProductCode);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_performed_by(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalPerformedBy);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_performance_grouping(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalPerformanceGrouping);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_original_release_date(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalOriginalReleaseDate);
	}

	/// <summary>
	/// The only string setting among the album_prefer_local_* getters, going by its setter.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_album_prefer_local_main_image(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalMainImage);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_labels(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalLabels);
	}

	public static Zendazo.Runtime.Value property_get_album_prefer_local_country(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalCountry);
	}

	/// <summary>
	/// Last getter. The setters below follow in the same order.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_album_prefer_local_catalog_number(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalCatalogNumber);
	}

	/// <summary>
	/// CoerceValue is asked for typeof(bool) and its object result is unboxed. A null result throws
	/// NullReferenceException, and a boxed non-bool such as 1 throws InvalidCastException before
	/// anything is assigned.
	/// </summary>
	public static void property_set_use_metadata_genres(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).UseMetadataGenres = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// The target cast is evaluated before CoerceValue. A wrong target type throws
	/// InvalidCastException without the Value being coerced. A null target lets coercion run, then
	/// throws NullReferenceException on assignment.
	/// </summary>
	public static void property_set_use_local_genres(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).UseLocalGenres = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Writes only TrackUseReplayGainTags. Callers that want both ReplayGain flags changed must
	/// call this setter and track_prefer_replaygain_tags.
	/// </summary>
	public static void property_set_track_use_replaygain_tags(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackUseReplayGainTags = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_track_prefer_replaygain_tags(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferReplayGainTags = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Bool setting. The unboxing rules of use_metadata_genres apply unchanged.
	/// </summary>
	public static void property_set_track_prefer_local_track_number(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalTrackNumber = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_track_prefer_local_title(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalTitle = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Unlike the bool track_prefer_local_* setters around it, this one coerces to string. A null
	/// coercion result passes the cast and is stored as null.
	/// </summary>
	public static void property_set_track_prefer_local_production_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalProductionCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// String setting. Whatever string CoerceValue returns is assigned without trimming or
	/// validation.
	/// </summary>
	public static void property_set_track_prefer_local_performer_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformerCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// The performance start date, location and end date setters each write one bool and do not
	/// update one another.
	/// </summary>
	public static void property_set_track_prefer_local_performance_start_date(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceStartDate = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_track_prefer_local_performance_location(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceLocation = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_track_prefer_local_performance_end_date(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalPerformanceEndDate = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Bool setting despite the numeric-sounding name. The Value must coerce to a boxed bool.
	/// </summary>
	public static void property_set_track_prefer_local_media_number(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalMediaNumber = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// String setting for main performer credits. It is written independently of the plain
	/// performer credits setting.
	/// </summary>
	public static void property_set_track_prefer_local_main_performer_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalMainPerformerCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Lyrics and LRC are set by separate calls, and setting one leaves the other as it was.
	/// </summary>
	public static void property_set_track_prefer_local_lyrics(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalLyrics = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_track_prefer_local_lrc(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalLRC = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Bool setting. A coerced null throws NullReferenceException before the property is touched.
	/// </summary>
	public static void property_set_track_prefer_local_is_live(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalIsLive = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// String setting. A null string passes the cast and is stored as is.
	/// </summary>
	public static void property_set_track_prefer_local_ensemble_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalEnsembleCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Conductor credits coerce to string, like the other credit settings.
	/// </summary>
	public static void property_set_track_prefer_local_conductor_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalConductorCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Composer credits coerce to string. A null result is stored as null.
	/// </summary>
	public static void property_set_track_prefer_local_composer_credits(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackPreferLocalComposerCredits = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Bool flag, set independently of the string-valued import date behavior setting below.
	/// </summary>
	public static void property_set_track_import_date_use_import_date_tag(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackImportDateUseImportDateTag = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Any string the coercion yields is stored. This method does not restrict it to particular
	/// values.
	/// </summary>
	public static void property_set_track_import_date_behavior(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).TrackImportDateBehavior = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// The delimiter string is stored as coerced. Nothing here checks for empty, null or repeated
	/// characters.
	/// </summary>
	public static void property_set_genre_tag_delimiters(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).GenreTagDelimiters = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Disc title and release date are bool settings written one at a time.
	/// </summary>
	public static void property_set_disc_prefer_local_title(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalTitle = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_disc_prefer_local_release_date(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalReleaseDate = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Disc image coerces to string, unlike the two disc flags above.
	/// </summary>
	public static void property_set_disc_prefer_local_image(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).DiscPreferLocalImage = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Stored as one string, with the same rules as genre_tag_delimiters.
	/// </summary>
	public static void property_set_artist_tag_delimiters(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).ArtistTagDelimiters = (string)binding.CoerceValue(value, typeof(string));
	}

	/// <summary>
	/// Each album_version_supports_* setter writes a single bool. Enabling one bracket kind leaves
	/// the other three unchanged.
	/// </summary>
	public static void property_set_album_version_supports_parens(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsParens = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_version_supports_brackets(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsBrackets = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_version_supports_braces(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsBraces = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_version_supports_angles(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionSupportsAngles = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// The three album_version_extract_from_* setters each write their own flag, and none of them
	/// is derived from another.
	/// </summary>
	public static void property_set_album_version_extract_from_version_tag(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromVersionTag = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_version_extract_from_paths(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromPaths = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_version_extract_from_album_title_tag(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumVersionExtractFromAlbumTitleTag = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Album title preference is a bool, set the same way as the disc and track title preferences.
	/// </summary>
	public static void property_set_album_prefer_local_title(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalTitle = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_prefer_local_release_date(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalReleaseDate = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Bool setting. The Value must coerce to a boxed bool, not a code string.
	/// </summary>
	public static void property_set_album_prefer_local_product_code(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalProductCode = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_prefer_local_performed_by(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalPerformedBy = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_prefer_local_performance_grouping(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalPerformanceGrouping = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_prefer_local_original_release_date(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalOriginalReleaseDate = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// The only album_prefer_local_* setter that coerces to string. A null result is stored rather
	/// than throwing.
	/// </summary>
	public static void property_set_album_prefer_local_main_image(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalMainImage = (string)binding.CoerceValue(value, typeof(string));
	}

	public static void property_set_album_prefer_local_labels(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalLabels = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_album_prefer_local_country(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalCountry = (bool)binding.CoerceValue(value, typeof(bool));
	}

	/// <summary>
	/// Last setter. It follows the same unboxing rules as the other bool setters.
	/// </summary>
	public static void property_set_album_prefer_local_catalog_number(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibrarySettingsInfo)that).AlbumPreferLocalCatalogNumber = (bool)binding.CoerceValue(value, typeof(bool));
	}

}
