/// <summary>
/// Exposes the settings of a LibrarySettingsEdit object to the Zendazo runtime as pairs of static
/// get and set functions, one pair per property. Each getter casts the untyped receiver to
/// LibrarySettingsEdit, reads one property and passes it to Binding.MakeDynamic to turn it into a
/// runtime Value. Each setter passes the incoming Value to Binding.CoerceValue with the property's
/// declared type, casts the result and assigns it. The only state touched is the receiver object,
/// so calls can come in any order. Every property_get_ suffix has a property_set_ twin with the
/// same suffix, listed in the same order.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LibrarySettingsEdit
{
    /// <summary>
    /// The receiver arrives as object, so the cast is the only type check. A receiver of another
    /// type throws InvalidCastException. A null receiver passes the cast and then throws
    /// NullReferenceException on the property read. The Binding is used only for the conversion and
    /// is not kept.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_use_metadata_genres(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).UseMetadataGenres);
    }

    /// <summary>
    /// Reads the flag with no coercion, so a Nullable&lt;bool&gt; that was never set goes to
    /// MakeDynamic unchanged, and MakeDynamic decides how it is represented as a runtime Value.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_use_local_genres(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).UseLocalGenres);
    }

    /// <summary>
    /// The suffix is the property name in lowercase with underscores, but word breaks don't always
    /// survive. replaygain becomes ReplayGain here, so a new entry must copy the exact C# property
    /// name rather than derive it from the suffix.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_use_replaygain_tags(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackUseReplayGainTags);
    }

    /// <summary>
    /// Only reads this flag. Any rule that ties it to TrackUseReplayGainTags would have to live
    /// outside this adapter, because each function touches exactly one property.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_replaygain_tags(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferReplayGainTags);
    }

    /// <summary>
    /// Returns the property as it is, with no default applied, so callers see the same value the
    /// edit object holds.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_track_number(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalTrackNumber);
    }

    /// <summary>
    /// Same cast, read and wrap steps as every other getter; only the property differs.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalTitle);
    }

    /// <summary>
    /// This PreferLocal setting is string-typed, not Nullable&lt;bool&gt;, as its setter's
    /// typeof(string) shows. Runtime code that reads it gets text, not a true or false flag.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_production_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalProductionCredits);
    }

    /// <summary>
    /// String-typed like the other credit settings, so the value handed to MakeDynamic is a string
    /// reference, which may be null.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_performer_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformerCredits);
    }

    /// <summary>
    /// The start-date and end-date flags are separate properties and are read on their own. Nothing
    /// here checks that the two agree.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_start_date(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceStartDate);
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag, read as is.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_location(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceLocation);
    }

    /// <summary>
    /// Paired with the start-date getter above; it reads only the end-date flag.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_performance_end_date(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceEndDate);
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag; the setter coerces to the same type.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_media_number(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalMediaNumber);
    }

    /// <summary>
    /// One of the string-typed credit settings, so it reads text rather than a flag.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_main_performer_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalMainPerformerCredits);
    }

    /// <summary>
    /// Reads the lyrics flag; the LRC flag below is a separate property with its own getter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_lyrics(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalLyrics);
    }

    /// <summary>
    /// Shows the casing gap: the suffix lrc maps to the property TrackPreferLocalLRC, which is all
    /// capitals.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_lrc(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalLRC);
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag returned without conversion.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_is_live(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalIsLive);
    }

    /// <summary>
    /// String-typed credit setting, matching typeof(string) in its setter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_ensemble_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalEnsembleCredits);
    }

    /// <summary>
    /// String-typed credit setting, read unchanged.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_conductor_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalConductorCredits);
    }

    /// <summary>
    /// String-typed credit setting, read unchanged.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_prefer_local_composer_credits(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalComposerCredits);
    }

    /// <summary>
    /// The import-date settings are two properties of different types. This one is a
    /// Nullable&lt;bool&gt;, and the behavior getter below returns a string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_import_date_use_import_date_tag(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackImportDateUseImportDateTag);
    }

    /// <summary>
    /// Returns the behavior as a raw string. No set of allowed values is enforced on either the
    /// read or the write side here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_import_date_behavior(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackImportDateBehavior);
    }

    /// <summary>
    /// Returns the delimiter string whole. Any splitting into separate delimiters happens wherever
    /// the value is consumed, not here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genre_tag_delimiters(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).GenreTagDelimiters);
    }

    /// <summary>
    /// The disc settings mix types: title and release date are Nullable&lt;bool&gt; flags.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_disc_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalTitle);
    }

    public static Zendazo.Runtime.Value property_get_disc_prefer_local_release_date(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalReleaseDate);
    }

    /// <summary>
    /// Unlike its disc neighbours, the image setting is a string, as the setter's typeof(string)
    /// shows.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_disc_prefer_local_image(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalImage);
    }

    /// <summary>
    /// Returns the artist delimiter string whole, with the same handling as the genre delimiters.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_artist_tag_delimiters(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).ArtistTagDelimiters);
    }

    /// <summary>
    /// Parens, brackets, braces and angles are four independent flags. Each getter reads only its
    /// own flag.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_version_supports_parens(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsParens);
    }

    public static Zendazo.Runtime.Value property_get_album_version_supports_brackets(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsBrackets);
    }

    public static Zendazo.Runtime.Value property_get_album_version_supports_braces(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsBraces);
    }

    public static Zendazo.Runtime.Value property_get_album_version_supports_angles(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsAngles);
    }

    /// <summary>
    /// The three extract-from flags are read separately. Any precedence among them is not decided
    /// here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_version_extract_from_version_tag(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromVersionTag);
    }

    public static Zendazo.Runtime.Value property_get_album_version_extract_from_paths(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromPaths);
    }

    public static Zendazo.Runtime.Value property_get_album_version_extract_from_album_title_tag(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromAlbumTitleTag);
    }

    /// <summary>
    /// The album PreferLocal settings are mostly Nullable&lt;bool&gt;. The main image is the only
    /// string one in this group.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalTitle);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_release_date(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalReleaseDate);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_product_code(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalProductCode);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_performed_by(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalPerformedBy);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_performance_grouping(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalPerformanceGrouping);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_original_release_date(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalOriginalReleaseDate);
    }

    /// <summary>
    /// String-typed, matching typeof(string) in its setter, unlike the other album PreferLocal
    /// settings.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_prefer_local_main_image(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalMainImage);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_labels(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalLabels);
    }

    public static Zendazo.Runtime.Value property_get_album_prefer_local_country(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalCountry);
    }

    /// <summary>
    /// The last getter. A new setting needs both a getter and a setter with the same suffix to keep
    /// the pairing.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_prefer_local_catalog_number(Zendazo.Runtime.Binding x, object otherSelf) {
        return x.MakeDynamic(((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalCatalogNumber);
    }

    /// <summary>
    /// C# evaluates the cast receiver before the right-hand side, so a wrong or null receiver
    /// throws before CoerceValue runs. CoerceValue returns object, and the explicit cast unboxes
    /// it. A null result becomes a null Nullable&lt;bool&gt; and clears the setting. A boxed value
    /// of another type throws InvalidCastException before assignment, leaving the old value in
    /// place.
    /// </summary>
    public static void property_set_use_metadata_genres(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).UseMetadataGenres = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Follows the same pattern. Runtime code that gets true back from CoerceValue sets
    /// UseLocalGenres to true, and UseMetadataGenres is not touched.
    /// </summary>
    public static void property_set_use_local_genres(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).UseLocalGenres = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Writes only the use flag. Setting it doesn't change the prefer flag below, so the two can
    /// end up in any combination.
    /// </summary>
    public static void property_set_track_use_replaygain_tags(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackUseReplayGainTags = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// An independent write of the prefer flag; see the note on the use flag above.
    /// </summary>
    public static void property_set_track_prefer_replaygain_tags(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferReplayGainTags = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// The typeof argument and the cast must both name the property's type. Changing only one
    /// compiles but fails at runtime with InvalidCastException.
    /// </summary>
    public static void property_set_track_prefer_local_track_number(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalTrackNumber = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Coerces to Nullable&lt;bool&gt;, the same type its getter reads back.
    /// </summary>
    public static void property_set_track_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalTitle = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Coerces to string because the property is a string. A null result is assigned as null, which
    /// leaves the credit text unset.
    /// </summary>
    public static void property_set_track_prefer_local_production_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalProductionCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// A string-typed credit setting with the same coercion as production credits.
    /// </summary>
    public static void property_set_track_prefer_local_performer_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformerCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// The start and end flags are written by separate calls, so an edit can leave them different.
    /// </summary>
    public static void property_set_track_prefer_local_performance_start_date(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceStartDate = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag coerced and assigned like the other flags.
    /// </summary>
    public static void property_set_track_prefer_local_performance_location(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceLocation = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Written on its own, with no check against the start-date flag.
    /// </summary>
    public static void property_set_track_prefer_local_performance_end_date(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalPerformanceEndDate = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag, following the same pattern.
    /// </summary>
    public static void property_set_track_prefer_local_media_number(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalMediaNumber = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// String coercion, matching the type of its getter's property.
    /// </summary>
    public static void property_set_track_prefer_local_main_performer_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalMainPerformerCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// Writes only the lyrics flag; the LRC flag has its own setter.
    /// </summary>
    public static void property_set_track_prefer_local_lyrics(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalLyrics = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Assigns to TrackPreferLocalLRC, whose capitalisation differs from the lowercase suffix.
    /// </summary>
    public static void property_set_track_prefer_local_lrc(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalLRC = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// A Nullable&lt;bool&gt; flag, following the same pattern.
    /// </summary>
    public static void property_set_track_prefer_local_is_live(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalIsLive = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// String coercion for a credit setting.
    /// </summary>
    public static void property_set_track_prefer_local_ensemble_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalEnsembleCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// String coercion for a credit setting.
    /// </summary>
    public static void property_set_track_prefer_local_conductor_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalConductorCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// String coercion for a credit setting.
    /// </summary>
    public static void property_set_track_prefer_local_composer_credits(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackPreferLocalComposerCredits = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// The boolean half of the import-date pair, coerced to Nullable&lt;bool&gt;.
    /// </summary>
    public static void property_set_track_import_date_use_import_date_tag(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackImportDateUseImportDateTag = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// The string half of the import-date pair. Whatever text CoerceValue yields is stored, with no
    /// check against a list of allowed values.
    /// </summary>
    public static void property_set_track_import_date_behavior(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).TrackImportDateBehavior = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// Stores the delimiter string exactly as coerced, null included. No parsing or deduplication
    /// of delimiters happens here.
    /// </summary>
    public static void property_set_genre_tag_delimiters(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).GenreTagDelimiters = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// A disc flag coerced to Nullable&lt;bool&gt;.
    /// </summary>
    public static void property_set_disc_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalTitle = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_disc_prefer_local_release_date(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalReleaseDate = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// The disc image is coerced to string, unlike the disc title and release-date flags next to
    /// it.
    /// </summary>
    public static void property_set_disc_prefer_local_image(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).DiscPreferLocalImage = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// Stored whole as a string, like the genre delimiters.
    /// </summary>
    public static void property_set_artist_tag_delimiters(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).ArtistTagDelimiters = (string)x.CoerceValue(newValue, typeof(string));
    }

    /// <summary>
    /// Example: if CoerceValue returns a boxed true, the cast yields true and only
    /// AlbumVersionSupportsParens changes. The brackets, braces and angles flags keep their values.
    /// </summary>
    public static void property_set_album_version_supports_parens(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsParens = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_version_supports_brackets(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsBrackets = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_version_supports_braces(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsBraces = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_version_supports_angles(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionSupportsAngles = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// Each extract-from flag is set on its own call. Setting one does not clear the others.
    /// </summary>
    public static void property_set_album_version_extract_from_version_tag(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromVersionTag = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_version_extract_from_paths(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromPaths = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_version_extract_from_album_title_tag(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumVersionExtractFromAlbumTitleTag = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// An album flag coerced to Nullable&lt;bool&gt;.
    /// </summary>
    public static void property_set_album_prefer_local_title(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalTitle = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_release_date(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalReleaseDate = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_product_code(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalProductCode = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_performed_by(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalPerformedBy = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_performance_grouping(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalPerformanceGrouping = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_original_release_date(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalOriginalReleaseDate = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// The only string-typed album PreferLocal setting, so its coercion target is typeof(string).
    /// </summary>
    public static void property_set_album_prefer_local_main_image(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalMainImage = (string)x.CoerceValue(newValue, typeof(string));
    }

    public static void property_set_album_prefer_local_labels(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalLabels = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    public static void property_set_album_prefer_local_country(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalCountry = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }

    /// <summary>
    /// The last setter. Adding a property means adding a matching getter and setter, each with the
    /// correct type in both typeof and the cast.
    /// </summary>
    public static void property_set_album_prefer_local_catalog_number(Zendazo.Runtime.Binding x, object otherSelf, Zendazo.Runtime.Value newValue) {
        ((Zalsabex.Broker.Api.LibrarySettingsEdit)otherSelf).AlbumPreferLocalCatalogNumber = (System.Nullable<bool>)x.CoerceValue(newValue, typeof(System.Nullable<bool>));
    }
}
