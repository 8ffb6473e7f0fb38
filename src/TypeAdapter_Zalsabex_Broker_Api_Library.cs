/*
 * Lets code that works through Binding and Value read a Library's state, find its operations and
 * follow its changes. Each property getter takes the Library as a plain Object and casts it. It
 * gets the value either from a static helper on brooexposure_BROKERLibrary or from a Library
 * property, then passes it through binding.MakeDynamic. Each method finder returns a one-element
 * MethodBase array found by reflection: mostly static helpers whose first parameter is Library,
 * and at the end two Library instance methods. subscribe and unsubscribe attach and detach
 * Binding's Handler1 on Library.Changed, and must be paired with the same Binding and Library.
 */
using Zendazo.Runtime;
using System;
using System.Collections.Generic;
using System.Reflection;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using QuameRio;

/// <summary>
/// Has no fields, so every member works only on the arguments it is given and keeps nothing between
/// calls. Any non-null Object passed as the target must be a Library, or the cast at the top of a
/// getter, subscribe or unsubscribe throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Library
{

/// <summary>
/// The value comes from the brooexposure_BROKERLibrary helper of the same name, not from a Library
/// property. Its parameter list matches the helper that method_get_daily_picks locates further
/// down. A null obj casts to null without error, so what happens then is up to the helper.
/// </summary>
public static Value property_get_supports_daily_picks(Binding binding, Object obj)
{  
  // The cast is the only type check here; an obj of another type throws before the helper runs,
  // and whatever the helper returns is wrapped unchanged.
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_daily_picks((Library)obj));
}


/// <summary>
/// The name pairs with method_get_zalsabex_editorial_playlists below, which finds a helper taking
/// Library, Profile and a plain Action. The flag itself is computed by its own helper from the cast
/// Library.
/// </summary>
public static Value property_get_supports_get_zalsabex_editorial_playlists(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_zalsabex_editorial_playlists((Library)obj));
}


/// <summary>
/// The name pairs with method_get_mixes below; method_get_mix, which takes a Sooid and an
/// Action&lt;string, Mix&gt;, has no flag of its own in this class.
/// </summary>
public static Value property_get_supports_get_mixes(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_mixes((Library)obj));
}


/// <summary>
/// The matching lookup, method_get_onebox_work_top_tracks, lists WorkLite before Profile. The flag
/// helper here takes only the Library.
/// </summary>
public static Value property_get_supports_get_onebox_work_top_tracks(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_work_top_tracks((Library)obj));
}


/// <summary>
/// This is the read half of a pair. method_set_drops_force_foryou below locates the helper that
/// takes Library and a bool, so this value is read through a getter and written through an invoked
/// method.
/// </summary>
public static Value property_get_drops_force_foryou(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_drops_force_foryou((Library)obj));
}


/// <summary>
/// Computed by the helper for the cast Library. The drops-related lookups further down
/// (method_drops_create_context, method_drops_deck, method_subscribe_artist_drops) each list
/// Library as their first parameter type as well.
/// </summary>
public static Value property_get_supports_get_artist_drops(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_artist_drops((Library)obj));
}


/// <summary>
/// The performer onebox flags from here on go through helpers. The matching lookups list
/// PerformerLite before Profile, for example method_get_onebox_performer_top_tracks.
/// </summary>
public static Value property_get_supports_get_onebox_performer_top_tracks(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_top_tracks((Library)obj));
}


/// <summary>
/// The name pairs with method_get_onebox_genres_for_you, whose parameters are only Library, Profile
/// and a plain Action, with no subject object.
/// </summary>
public static Value property_get_supports_get_onebox_genres_for_you(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genres_for_you((Library)obj));
}


/// <summary>
/// Same route as the flags above; only the helper name changes, so renaming that helper requires
/// changing this call and the string in the matching lookup.
/// </summary>
public static Value property_get_supports_get_onebox_recommended_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_recommended_performers((Library)obj));
}


/// <summary>
/// The matching lookup for featured performers is one of the few onebox lookups with a typed
/// callback, Action&lt;string, DataList&lt;PerformerLite&gt;&gt;, instead of a plain Action.
/// </summary>
public static Value property_get_supports_get_onebox_featured_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_featured_performers((Library)obj));
}


/// <summary>
/// The value comes from the helper for the cast Library; it pairs with
/// method_get_onebox_top_performers, which takes Library, Profile and Action.
/// </summary>
public static Value property_get_supports_get_onebox_top_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_top_performers((Library)obj));
}


/// <summary>
/// Distinct from property_get_supports_onebox_featured_collaboration further down: that one calls a
/// helper with no "get_" in its name, and the two helpers can return different values.
/// </summary>
public static Value property_get_supports_get_onebox_performer_featured_collaboration(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_featured_collaboration((Library)obj));
}


/// <summary>
/// Like the collaboration flag above, this has a separately named twin without "get_",
/// property_get_supports_onebox_featured_covered_performer, backed by a different helper.
/// </summary>
public static Value property_get_supports_get_onebox_performer_featured_covered_performer(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_featured_covered_performer((Library)obj));
}


/// <summary>
/// The value comes from the helper of the same name; the matching lookup takes a PerformerLite
/// subject.
/// </summary>
public static Value property_get_supports_get_onebox_performer_also_from(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_also_from((Library)obj));
}


/// <summary>
/// Genre-based flags start here. Their matching lookups take a string in the subject position where
/// the performer-based ones take a PerformerLite.
/// </summary>
public static Value property_get_supports_get_onebox_genre_works_by_form(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_works_by_form((Library)obj));
}


/// <summary>
/// Composer lookups such as method_get_onebox_composer_works_by_form take a PerformerLite subject,
/// so composers travel as PerformerLite through these helpers.
/// </summary>
public static Value property_get_supports_get_onebox_composer_works_by_form(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_composer_works_by_form((Library)obj));
}


/// <summary>
/// The matching lookup's callback is Action&lt;string, DataList&lt;PerformerWithExtras&gt;&gt;, not
/// the plain Action used by the performer-subject lookups.
/// </summary>
public static Value property_get_supports_get_onebox_genre_recommended_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_recommended_performers((Library)obj));
}


/// <summary>
/// The value comes from its own helper. The matching lookup's callback carries
/// DataList&lt;AlbumWithExtras&gt;.
/// </summary>
public static Value property_get_supports_get_onebox_genre_recommended_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_recommended_albums((Library)obj));
}


/// <summary>
/// The matching lookup shares its callback type, Action&lt;string,
/// DataList&lt;AlbumWithExtras&gt;&gt;, with the genre recommended-albums lookup.
/// </summary>
public static Value property_get_supports_get_onebox_genre_new_releases(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_new_releases((Library)obj));
}


/// <summary>
/// The value comes from the helper. The matching lookup's callback carries
/// DataList&lt;PerformerWithExtras&gt;, the same element type as genre recommended performers.
/// </summary>
public static Value property_get_supports_get_onebox_genre_top_composers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_top_composers((Library)obj));
}


/// <summary>
/// The matching lookup's callback carries DataList&lt;WorkLite&gt;, the same element type used by
/// method_get_onebox_composer_top_works.
/// </summary>
public static Value property_get_supports_get_onebox_genre_top_works(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_top_works((Library)obj));
}


/// <summary>
/// The matching lookup's callback carries DataList&lt;TrackLite&gt;.
/// </summary>
public static Value property_get_supports_get_onebox_genre_top_tracks(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_top_tracks((Library)obj));
}


/// <summary>
/// The matching lookup's callback carries DataList&lt;AlbumLite&gt;, not the AlbumWithExtras used
/// by the genre recommended and new-release albums.
/// </summary>
public static Value property_get_supports_get_onebox_genre_top_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_top_albums((Library)obj));
}


/// <summary>
/// Last of the genre flags. Its lookup's callback carries DataList&lt;PerformerLite&gt;.
/// </summary>
public static Value property_get_supports_get_onebox_genre_top_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_genre_top_performers((Library)obj));
}


/// <summary>
/// Work-subject flag; the matching lookup method_get_onebox_work_more_form takes a WorkLite before
/// Profile.
/// </summary>
public static Value property_get_supports_get_onebox_work_more_form(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_work_more_form((Library)obj));
}


/// <summary>
/// The value comes from its own helper. Unlike the other composer lookups, the composer top-works
/// lookup has a typed callback.
/// </summary>
public static Value property_get_supports_get_onebox_composer_top_works(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_composer_top_works((Library)obj));
}


/// <summary>
/// Work-subject flags for performers, ensembles and conductors each have a composer-subject twin
/// further down; the twins call different helpers.
/// </summary>
public static Value property_get_supports_get_onebox_work_top_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_work_top_performers((Library)obj));
}


/// <summary>
/// The value comes from the helper; it pairs with method_get_onebox_work_top_ensembles, whose
/// subject is a WorkLite.
/// </summary>
public static Value property_get_supports_get_onebox_work_top_ensembles(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_work_top_ensembles((Library)obj));
}


/// <summary>
/// The value comes from the helper; it pairs with method_get_onebox_work_top_conductors, whose
/// subject is a WorkLite.
/// </summary>
public static Value property_get_supports_get_onebox_work_top_conductors(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_work_top_conductors((Library)obj));
}


/// <summary>
/// Composer twin of the work top-performers flag, backed by a separate helper.
/// </summary>
public static Value property_get_supports_get_onebox_composer_top_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_composer_top_performers((Library)obj));
}


/// <summary>
/// Composer twin of the work top-ensembles flag, backed by a separate helper.
/// </summary>
public static Value property_get_supports_get_onebox_composer_top_ensembles(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_composer_top_ensembles((Library)obj));
}


/// <summary>
/// Composer twin of the work top-conductors flag, backed by a separate helper.
/// </summary>
public static Value property_get_supports_get_onebox_composer_top_conductors(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_composer_top_conductors((Library)obj));
}


/// <summary>
/// The matching lookup takes a PerformerLite subject, like the other composer lookups.
/// </summary>
public static Value property_get_supports_get_onebox_similar_composers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_similar_composers((Library)obj));
}


/// <summary>
/// Album-subject flags start here; their matching lookups take an AlbumLite before Profile.
/// </summary>
public static Value property_get_supports_get_onebox_album_similar_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_album_similar_performers((Library)obj));
}


/// <summary>
/// Performer-subject counterpart of the album similar-performers flag above; the two flags and
/// their lookups are separate.
/// </summary>
public static Value property_get_supports_get_onebox_similar_performers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_similar_performers((Library)obj));
}


/// <summary>
/// The value comes from the helper. The matching lookup has the album-subject parameter shape:
/// Library, AlbumLite, Profile, Action.
/// </summary>
public static Value property_get_supports_get_onebox_album_more_from_collaborators(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_album_more_from_collaborators((Library)obj));
}


/// <summary>
/// The value comes from its own helper; it pairs with an album-subject lookup.
/// </summary>
public static Value property_get_supports_get_onebox_album_more_from_artist(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_album_more_from_artist((Library)obj));
}


/// <summary>
/// The value comes from the helper; the matching timeline lookup also takes an AlbumLite.
/// </summary>
public static Value property_get_supports_get_onebox_timeline_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_timeline_albums((Library)obj));
}


/// <summary>
/// The value comes from the helper; it pairs with method_get_onebox_similar_albums.
/// </summary>
public static Value property_get_supports_get_onebox_similar_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_similar_albums((Library)obj));
}


/// <summary>
/// Performer-subject again; the matching lookup takes a PerformerLite.
/// </summary>
public static Value property_get_supports_get_onebox_performer_recommended_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_recommended_albums((Library)obj));
}


/// <summary>
/// Performer new releases and album new releases (two flags down) are separate flags backed by
/// separate helpers.
/// </summary>
public static Value property_get_supports_get_onebox_performer_new_releases(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_new_releases((Library)obj));
}


/// <summary>
/// Album-subject twin of the performer new-releases flag.
/// </summary>
public static Value property_get_supports_get_onebox_album_new_releases(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_album_new_releases((Library)obj));
}


/// <summary>
/// The value comes from the helper; the matching lookup takes a PerformerLite.
/// </summary>
public static Value property_get_supports_get_onebox_performer_notable_band_members(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_performer_notable_band_members((Library)obj));
}


/// <summary>
/// Album-subject. Its lookup is one of the few album lookups with a typed callback,
/// Action&lt;string, DataList&lt;PerformerWithExtras&gt;&gt;.
/// </summary>
public static Value property_get_supports_get_onebox_album_notable_contributors(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_album_notable_contributors((Library)obj));
}


/// <summary>
/// The matching lookup takes an AlbumLite, so this "more from genre" source is keyed by album, not
/// by a genre string.
/// </summary>
public static Value property_get_supports_get_onebox_more_from_genre(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_more_from_genre((Library)obj));
}


/// <summary>
/// The matching lookup's callback carries a single OneBox_MoreFromDateRange rather than a DataList.
/// </summary>
public static Value property_get_supports_get_onebox_more_from_date_range(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_more_from_date_range((Library)obj));
}


/// <summary>
/// The matching heyday lookup takes a PerformerLite subject.
/// </summary>
public static Value property_get_supports_get_onebox_heyday_albums(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_onebox_heyday_albums((Library)obj));
}


/// <summary>
/// Not a boolean-style flag: the helper returns a value that is wrapped as is, whatever its type.
/// It sits beside method_get_toplevel_genres, which takes GetGenreParameters.
/// </summary>
public static Value property_get_toplevel_genre_names(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_toplevel_genre_names((Library)obj));
}


/// <summary>
/// Calls the helper without "get_" in its name, so it is independent of
/// property_get_supports_get_onebox_performer_featured_collaboration above. It pairs with
/// method_get_onebox_featured_collaboration, which has no subject parameter.
/// </summary>
public static Value property_get_supports_onebox_featured_collaboration(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_onebox_featured_collaboration((Library)obj));
}


/// <summary>
/// Subject-less counterpart of the performer-subject covered-performer flag; it pairs with
/// method_get_onebox_featured_covered_performer, which takes only Library, Profile and Action.
/// </summary>
public static Value property_get_supports_onebox_featured_covered_performer(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_onebox_featured_covered_performer((Library)obj));
}


/// <summary>
/// The value comes from the helper; it pairs with method_get_new_releases_for_you, which takes
/// Library, Profile and Action.
/// </summary>
public static Value property_get_supports_get_new_releases_for_you(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_supports_get_new_releases_for_you((Library)obj));
}


/// <summary>
/// Last value that goes through a brooexposure_BROKERLibrary helper; every getter after this reads
/// a Library property directly.
/// </summary>
public static Value property_get_is_local(Binding binding, Object obj)
{  
  return binding.MakeDynamic(brooexposure_BROKERLibrary.property_get_is_local((Library)obj));
}


/// <summary>
/// From here the value is read straight from a Library property with no helper in between. The cast
/// Library must not be null, because the property access would then throw NullReferenceException.
/// </summary>
public static Value property_get_work_count(Binding binding, Object obj)
{  
  // Whatever type WorkCount has is passed to MakeDynamic as it is; no conversion or range check
  // happens here.
  return binding.MakeDynamic(((Library)obj).WorkCount);
}


/// <summary>
/// Reads TracksWithLyrics directly; the exposed name and the property name differ only in casing
/// and separators.
/// </summary>
public static Value property_get_tracks_with_lyrics(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).TracksWithLyrics);
}


/// <summary>
/// Reads TracksWithExtendedMetadata directly.
/// </summary>
public static Value property_get_tracks_with_extended_metadata(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).TracksWithExtendedMetadata);
}


/// <summary>
/// Reads TracksInDatabase, a separate property from TrackCount two getters down; this class does
/// not relate the two.
/// </summary>
public static Value property_get_tracks_in_database(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).TracksInDatabase);
}


/// <summary>
/// Reads TrackCount. HiddenTrackCount is exposed separately further down, and nothing here combines
/// the two.
/// </summary>
public static Value property_get_track_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).TrackCount);
}


/// <summary>
/// Unlike the helper-backed supports flags above, this capability is a plain Library property.
/// </summary>
public static Value property_get_supports_virtual_history_query(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsVirtualHistoryQuery);
}


/// <summary>
/// Read directly. The matching operation is found by method_set_main_image, which takes an
/// AlbumBase and an AuxFileBase.
/// </summary>
public static Value property_get_supports_set_main_image(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsSetMainImage);
}


/// <summary>
/// Read directly. The listen-later add, remove, set and preference lookups below have no flag of
/// their own in this class.
/// </summary>
public static Value property_get_supports_listen_later(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsListenLater);
}


/// <summary>
/// Reads SupportsGlobalBans directly; the ban lookups below take lists of works, tracks, albums or
/// performers.
/// </summary>
public static Value property_get_supports_global_bans(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsGlobalBans);
}


/// <summary>
/// Read directly. It pairs with method_get_recents, which takes Profile, a string and a plain
/// Action.
/// </summary>
public static Value property_get_supports_get_recents(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsGetRecents);
}


/// <summary>
/// Read directly. It pairs with method_get_profile_stats, which has the same parameter shape as
/// method_get_recents.
/// </summary>
public static Value property_get_supports_get_profile_stats(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsGetProfileStats);
}


/// <summary>
/// Read directly. It pairs with method_get_profile_listening, which takes no string, unlike stats
/// and recents.
/// </summary>
public static Value property_get_supports_get_profile_listening(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsGetProfileListening);
}


/// <summary>
/// The exposed name says "genrelites" while the property is SupportsGetGenreLites; a search for one
/// spelling will not find the other.
/// </summary>
public static Value property_get_supports_get_genrelites(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportsGetGenreLites);
}


/// <summary>
/// Passes the SupportedMetadataLanguages object itself, not a copy made here, to MakeDynamic.
/// </summary>
public static Value property_get_supported_metadata_languages(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportedMetadataLanguages);
}


/// <summary>
/// The exposed name ends in "contentsources" while the property is SupportedMetadataContentSources.
/// </summary>
public static Value property_get_supported_metadata_contentsources(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).SupportedMetadataContentSources);
}


/// <summary>
/// Read-only view. The matching write goes through method_set_streaming_service_content_preference,
/// which takes a string.
/// </summary>
public static Value property_get_preferred_streaming_service(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PreferredStreamingService);
}


/// <summary>
/// Read-only view of PreferEditedVersions. Writing goes through
/// method_set_edited_content_preference, which takes a string, not a bool.
/// </summary>
public static Value property_get_prefer_edited_versions(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PreferEditedVersions);
}


/// <summary>
/// Counts for all performers; the MainPerformers variants further down are separate properties.
/// </summary>
public static Value property_get_performers_with_extended_metadata(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PerformersWithExtendedMetadata);
}


/// <summary>
/// Read directly from PerformersWithBiography.
/// </summary>
public static Value property_get_performers_with_biography(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PerformersWithBiography);
}


/// <summary>
/// Reads PerformerCount, distinct from MainPerformerCount and MainPerformerCountIncludingHidden
/// below.
/// </summary>
public static Value property_get_performer_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PerformerCount);
}


/// <summary>
/// Reads PerformanceCount, a separate property from PerformerCount above.
/// </summary>
public static Value property_get_performance_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).PerformanceCount);
}


/// <summary>
/// Read-only view of MqaPreference. The setter lookup method_set_mqa_content_preference takes the
/// new value as a string.
/// </summary>
public static Value property_get_mqa_preference(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).MqaPreference);
}


/// <summary>
/// Main-performer variant of the extended-metadata count.
/// </summary>
public static Value property_get_main_performers_with_extended_metadata(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).MainPerformersWithExtendedMetadata);
}


/// <summary>
/// Main-performer variant of the biography count.
/// </summary>
public static Value property_get_main_performers_with_biography(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).MainPerformersWithBiography);
}


/// <summary>
/// This and the next getter read two separate properties. Any relation between them, such as one
/// including hidden performers, comes from Library, not from this code.
/// </summary>
public static Value property_get_main_performer_count_including_hidden(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).MainPerformerCountIncludingHidden);
}


/// <summary>
/// Reads MainPerformerCount directly.
/// </summary>
public static Value property_get_main_performer_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).MainPerformerCount);
}


/// <summary>
/// Passes the LoggedInStreamingServices value through unchanged.
/// </summary>
public static Value property_get_logged_in_streaming_services(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).LoggedInStreamingServices);
}


/// <summary>
/// The exposed name drops the "Is" prefix of IsLocalizedNamesEnabled.
/// </summary>
public static Value property_get_localized_names_enabled(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsLocalizedNamesEnabled);
}


/// <summary>
/// The exposed name says "content" but the property read is IsLocalizedContentSourcesEnabled.
/// </summary>
public static Value property_get_localized_content_enabled(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsLocalizedContentSourcesEnabled);
}


/// <summary>
/// Read directly. Work merging and mapping lookups further down (method_merge_works,
/// method_remove_work_mappings) have no check of their own here.
/// </summary>
public static Value property_get_is_work_mapping_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsWorkMappingSupported);
}


/// <summary>
/// The "_v2" suffix is part of both the exposed name and the property,
/// IsStreamingContentPreferencesSupportedV2.
/// </summary>
public static Value property_get_is_streaming_content_preferences_supported_v2(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsStreamingContentPreferencesSupportedV2);
}


/// <summary>
/// Read directly. It pairs with method_get_skipped_files, which takes two strings and an
/// Action&lt;string, SkippedFiles&gt;.
/// </summary>
public static Value property_get_is_skipped_files_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsSkippedFilesSupported);
}


/// <summary>
/// Read directly. It pairs with the settings lookups: method_new_settings_edit,
/// method_edit_settings and method_get_settings_info.
/// </summary>
public static Value property_get_is_settings_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsSettingsSupported);
}


/// <summary>
/// Read directly. It pairs with method_get_performer_mapping_edit_info and
/// method_remove_performer_mappings.
/// </summary>
public static Value property_get_is_performer_mapping_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsPerformerMappingSupported);
}


/// <summary>
/// Read directly. It pairs with method_get_genre_mapping_edit_info.
/// </summary>
public static Value property_get_is_genre_mapping_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsGenreMappingSupported);
}


/// <summary>
/// Read directly. It pairs with method_get_folder_browser_toplevel, which takes a Sooid.
/// </summary>
public static Value property_get_is_folder_browser_supported(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).IsFolderBrowserSupported);
}


/// <summary>
/// Hidden work count, read directly; it is independent of WorkCount.
/// </summary>
public static Value property_get_hidden_work_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).HiddenWorkCount);
}


/// <summary>
/// Read directly; the hide and unhide track lookups below are the operations that act on hidden
/// tracks.
/// </summary>
public static Value property_get_hidden_track_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).HiddenTrackCount);
}


/// <summary>
/// Read directly; it corresponds to the hide and unhide album lookups below.
/// </summary>
public static Value property_get_hidden_album_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).HiddenAlbumCount);
}


/// <summary>
/// Passes FirstRun through unchanged.
/// </summary>
public static Value property_get_first_run(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).FirstRun);
}


/// <summary>
/// Read directly from DuplicateAlbumCount.
/// </summary>
public static Value property_get_duplicate_album_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).DuplicateAlbumCount);
}


/// <summary>
/// Read directly from CreditCount.
/// </summary>
public static Value property_get_credit_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).CreditCount);
}


/// <summary>
/// ComposerCount and ClassicalComposerCount are separate properties; this getter does not derive
/// one from the other.
/// </summary>
public static Value property_get_composer_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).ComposerCount);
}


/// <summary>
/// Read directly from ClassicalComposerCount.
/// </summary>
public static Value property_get_classical_composer_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).ClassicalComposerCount);
}


/// <summary>
/// Exposes the Broker object itself through MakeDynamic, so callers reach an object, not a scalar.
/// </summary>
public static Value property_get_broker(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).Broker);
}


/// <summary>
/// Read directly from AlbumsWithReview.
/// </summary>
public static Value property_get_albums_with_review(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).AlbumsWithReview);
}


/// <summary>
/// Read directly from AlbumsWithExtendedMetadata.
/// </summary>
public static Value property_get_albums_with_extended_metadata(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).AlbumsWithExtendedMetadata);
}


/// <summary>
/// Read directly from AlbumsWithCovers.
/// </summary>
public static Value property_get_albums_with_covers(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).AlbumsWithCovers);
}


/// <summary>
/// Last property getter. AlbumCount and HiddenAlbumCount are read independently.
/// </summary>
public static Value property_get_album_count(Binding binding, Object obj)
{  
  return binding.MakeDynamic(((Library)obj).AlbumCount);
}


/// <summary>
/// Method finders take no target; they only describe an operation. The caller later invokes the
/// returned MethodBase, passing the Library as the first argument because the helper is static. The
/// lookup runs again on every call, and nothing here caches it.
/// </summary>
public static MethodBase[] method_create_work_tracks_browser()
{
  // One slot, because exactly one helper is looked up.
  MethodBase[] methods = new MethodBase[1];
  // Static | NonPublic | Public finds static helpers of any access level but skips instance
  // methods. GetMethod returns null when no method accepts the listed types in this order, and
  // that null is what ends up in the slot.
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_create_work_tracks_browser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(WorkLite)}, null);
  // A new array is returned on each call, so callers can keep or change it without affecting later
  // calls.
  return methods;
}


/// <summary>
/// Same Profile-then-subject order as the work-tracks browser, with PerformerLite as the subject
/// type.
/// </summary>
public static MethodBase[] method_create_performer_works_browser()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_create_performer_works_browser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(PerformerLite)}, null);
  return methods;
}


/// <summary>
/// Shares its parameter list exactly with method_create_work_tracks_browser; only the helper name
/// in the string tells them apart.
/// </summary>
public static MethodBase[] method_create_work_albums_browser()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_create_work_albums_browser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(WorkLite)}, null);
  return methods;
}


/// <summary>
/// Shares its parameter list with method_create_performer_works_browser and
/// method_create_performer_albums_browser.
/// </summary>
public static MethodBase[] method_create_performer_tracks_browser()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_create_performer_tracks_browser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(PerformerLite)}, null);
  return methods;
}


/// <summary>
/// Last browser factory. All five browser lookups put Profile before the subject, unlike most
/// onebox lookups further down.
/// </summary>
public static MethodBase[] method_create_performer_albums_browser()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_create_performer_albums_browser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(PerformerLite)}, null);
  return methods;
}


/// <summary>
/// The callback type Action&lt;int&gt; means the helper reports a number through the callback. The
/// listed type must stay Action&lt;int&gt; for this lookup to match.
/// </summary>
public static MethodBase[] method_get_daily_picks_blacklist_count()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_daily_picks_blacklist_count", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action<int>)}, null);
  return methods;
}


/// <summary>
/// Paired with the count lookup above. This one reports through Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_clear_daily_picks_blacklist()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_clear_daily_picks_blacklist", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Three bools in a row. The lookup tells them apart only by position, so the order of the helper's
/// parameters must not change.
/// </summary>
public static MethodBase[] method_get_daily_picks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_daily_picks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(bool), typeof(bool), typeof(bool), typeof(Action<DataList<DailyPicksBox>>)}, null);
  return methods;
}


/// <summary>
/// Plain Action with no arguments, so any result must reach the caller some other way than through
/// the callback's parameters.
/// </summary>
public static MethodBase[] method_get_zalsabex_editorial_playlists()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_zalsabex_editorial_playlists", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Takes a Sooid to pick one item and reports through Action&lt;string, Mix&gt;; method_get_mixes
/// below has no Sooid and a plain Action.
/// </summary>
public static MethodBase[] method_get_mix()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_mix", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Sooid), typeof(Action<string, Mix>)}, null);
  return methods;
}


/// <summary>
/// The Library, Profile, Action shape is shared by many lookups here, so the name string is the
/// only thing that selects this helper.
/// </summary>
public static MethodBase[] method_get_mixes()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_mixes", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Subject before Profile: Library, WorkLite, Profile, Action. Swapping the two in the list would
/// make the lookup return null.
/// </summary>
public static MethodBase[] method_get_onebox_work_top_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_work_top_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(WorkLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// No Profile and no subject; the helper acts on the Library alone and reports through
/// Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_show_discovery_strip_for_all_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_show_discovery_strip_for_all_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;int&gt;, like method_get_daily_picks_blacklist_count.
/// </summary>
public static MethodBase[] method_get_hidden_discovery_strip_count()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_hidden_discovery_strip_count", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<int>)}, null);
  return methods;
}


/// <summary>
/// Takes PerformerBase, not PerformerLite, then a bool and an Action&lt;string&gt; callback.
/// </summary>
public static MethodBase[] method_set_discovery_strip_hidden()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_discovery_strip_hidden", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerBase), typeof(bool), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// No callback: PerformerLite, DropsForYou and two bools, so any result is the helper's return
/// value.
/// </summary>
public static MethodBase[] method_drops_create_context()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_drops_create_context", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(DropsForYou), typeof(bool), typeof(bool)}, null);
  return methods;
}


/// <summary>
/// Takes an ImageSpec and reports another ImageSpec through Action&lt;ImageSpec&gt;.
/// </summary>
public static MethodBase[] method_get_palette_backdrop()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_palette_backdrop", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(ImageSpec), typeof(Action<ImageSpec>)}, null);
  return methods;
}


/// <summary>
/// A long comes before Profile, then a string, and there is no callback.
/// </summary>
public static MethodBase[] method_drops_deck()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_drops_deck", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(long), typeof(Profile), typeof(string)}, null);
  return methods;
}


/// <summary>
/// The callback has four arguments, ListDataSource&lt;DropEssential&gt;, DropsForYou, object and
/// bool, and the listed generic type must match that exactly.
/// </summary>
public static MethodBase[] method_subscribe_artist_drops()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_subscribe_artist_drops", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(long), typeof(Profile), typeof(Action<ListDataSource<DropEssential>, DropsForYou, object, bool>)}, null);
  return methods;
}


/// <summary>
/// Write side of property_get_drops_force_foryou: takes the new bool and no callback.
/// </summary>
public static MethodBase[] method_set_drops_force_foryou()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_drops_force_foryou", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(bool)}, null);
  return methods;
}


/// <summary>
/// Performer-subject onebox shape: Library, PerformerLite, Profile, Action. Many lookups below
/// share it and differ only by name.
/// </summary>
public static MethodBase[] method_get_onebox_performer_top_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_top_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Subject-less onebox shape: Library, Profile, Action.
/// </summary>
public static MethodBase[] method_get_onebox_genres_for_you()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genres_for_you", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Same subject-less shape as method_get_onebox_genres_for_you.
/// </summary>
public static MethodBase[] method_get_onebox_recommended_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_recommended_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Subject-less but with a typed callback, Action&lt;string, DataList&lt;PerformerLite&gt;&gt;.
/// </summary>
public static MethodBase[] method_get_onebox_featured_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_featured_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action<string, DataList<PerformerLite>>)}, null);
  return methods;
}


/// <summary>
/// Subject-less shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_top_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_top_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject counterpart of method_get_onebox_featured_collaboration further down, which
/// takes no PerformerLite.
/// </summary>
public static MethodBase[] method_get_onebox_performer_featured_collaboration()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_featured_collaboration", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape; its subject-less twin is method_get_onebox_featured_covered_performer.
/// </summary>
public static MethodBase[] method_get_onebox_performer_featured_covered_performer()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_featured_covered_performer", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_performer_also_from()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_also_from", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Genre onebox shape: a string subject, then Profile, then Action&lt;string,
/// DataList&lt;...&gt;&gt;. Here the element type is OneBox_WorksByForm.
/// </summary>
public static MethodBase[] method_get_onebox_genre_works_by_form()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_works_by_form", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<OneBox_WorksByForm>>)}, null);
  return methods;
}


/// <summary>
/// Composer subject passed as PerformerLite, with a plain Action, unlike the typed callback of the
/// genre works-by-form lookup above.
/// </summary>
public static MethodBase[] method_get_onebox_composer_works_by_form()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_composer_works_by_form", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is PerformerWithExtras.
/// </summary>
public static MethodBase[] method_get_onebox_genre_recommended_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_recommended_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<PerformerWithExtras>>)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is AlbumWithExtras.
/// </summary>
public static MethodBase[] method_get_onebox_genre_recommended_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_recommended_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<AlbumWithExtras>>)}, null);
  return methods;
}


/// <summary>
/// Identical parameter list to the genre recommended-albums lookup; only the name string differs.
/// </summary>
public static MethodBase[] method_get_onebox_genre_new_releases()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_new_releases", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<AlbumWithExtras>>)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is PerformerWithExtras, the same list as genre recommended
/// performers.
/// </summary>
public static MethodBase[] method_get_onebox_genre_top_composers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_top_composers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<PerformerWithExtras>>)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is WorkLite.
/// </summary>
public static MethodBase[] method_get_onebox_genre_top_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_top_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<WorkLite>>)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is TrackLite.
/// </summary>
public static MethodBase[] method_get_onebox_genre_top_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_top_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<TrackLite>>)}, null);
  return methods;
}


/// <summary>
/// Genre shape whose element type is AlbumLite.
/// </summary>
public static MethodBase[] method_get_onebox_genre_top_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_top_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<AlbumLite>>)}, null);
  return methods;
}


/// <summary>
/// Last genre lookup; its element type is PerformerLite.
/// </summary>
public static MethodBase[] method_get_onebox_genre_top_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_genre_top_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Profile), typeof(Action<string, DataList<PerformerLite>>)}, null);
  return methods;
}


/// <summary>
/// Work-subject shape: Library, WorkLite, Profile, Action.
/// </summary>
public static MethodBase[] method_get_onebox_work_more_form()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_work_more_form", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(WorkLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Composer subject as PerformerLite, but with a typed Action&lt;string,
/// DataList&lt;WorkLite&gt;&gt; callback, unlike the other composer lookups.
/// </summary>
public static MethodBase[] method_get_onebox_composer_top_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_composer_top_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action<string, DataList<WorkLite>>)}, null);
  return methods;
}


/// <summary>
/// The work top-performers, top-ensembles and top-conductors lookups have identical parameter
/// lists.
/// </summary>
public static MethodBase[] method_get_onebox_work_top_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_work_top_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(WorkLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Work-subject shape; only the name string separates it from the neighbouring lookups.
/// </summary>
public static MethodBase[] method_get_onebox_work_top_ensembles()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_work_top_ensembles", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(WorkLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Work-subject shape; composer twins follow, with PerformerLite in the subject position.
/// </summary>
public static MethodBase[] method_get_onebox_work_top_conductors()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_work_top_conductors", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(WorkLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Composer twin of method_get_onebox_work_top_performers.
/// </summary>
public static MethodBase[] method_get_onebox_composer_top_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_composer_top_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Composer twin of the work top-ensembles lookup.
/// </summary>
public static MethodBase[] method_get_onebox_composer_top_ensembles()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_composer_top_ensembles", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Composer twin of the work top-conductors lookup.
/// </summary>
public static MethodBase[] method_get_onebox_composer_top_conductors()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_composer_top_conductors", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape used for composers.
/// </summary>
public static MethodBase[] method_get_onebox_similar_composers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_similar_composers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject shape: Library, AlbumLite, Profile, Action.
/// </summary>
public static MethodBase[] method_get_onebox_album_similar_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_album_similar_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject twin of the album similar-performers lookup.
/// </summary>
public static MethodBase[] method_get_onebox_similar_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_similar_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_album_more_from_collaborators()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_album_more_from_collaborators", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_album_more_from_artist()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_album_more_from_artist", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_timeline_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_timeline_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_similar_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_similar_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_performer_recommended_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_recommended_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape; its album twin follows.
/// </summary>
public static MethodBase[] method_get_onebox_performer_new_releases()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_new_releases", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album-subject twin of the performer new-releases lookup.
/// </summary>
public static MethodBase[] method_get_onebox_album_new_releases()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_album_new_releases", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_performer_notable_band_members()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_performer_notable_band_members", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album subject with a typed Action&lt;string, DataList&lt;PerformerWithExtras&gt;&gt; callback.
/// </summary>
public static MethodBase[] method_get_onebox_album_notable_contributors()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_album_notable_contributors", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action<string, DataList<PerformerWithExtras>>)}, null);
  return methods;
}


/// <summary>
/// Album subject even though the name mentions genre; the listed type is AlbumLite, not string.
/// </summary>
public static MethodBase[] method_get_onebox_more_from_genre()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_more_from_genre", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Album subject, and the callback carries a single OneBox_MoreFromDateRange value, not a list.
/// </summary>
public static MethodBase[] method_get_onebox_more_from_date_range()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_more_from_date_range", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumLite), typeof(Profile), typeof(Action<string, OneBox_MoreFromDateRange>)}, null);
  return methods;
}


/// <summary>
/// Performer-subject shape with a plain Action.
/// </summary>
public static MethodBase[] method_get_onebox_heyday_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_heyday_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(PerformerLite), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Takes a string and an IList&lt;object&gt;, so items of any type can be passed; it reports
/// through Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_dismiss_recommendations()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_dismiss_recommendations", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(IList<object>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Subject-less twin of the performer featured-collaboration lookup.
/// </summary>
public static MethodBase[] method_get_onebox_featured_collaboration()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_featured_collaboration", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Subject-less twin of the performer featured-covered-performer lookup.
/// </summary>
public static MethodBase[] method_get_onebox_featured_covered_performer()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_onebox_featured_covered_performer", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Subject-less shape: Library, Profile, Action.
/// </summary>
public static MethodBase[] method_get_new_releases_for_you()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_new_releases_for_you", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Nine parameters after Library. Nullable&lt;int&gt; must be listed as such, because a helper
/// taking plain int would not accept a Nullable&lt;int&gt; and the lookup would return null.
/// </summary>
public static MethodBase[] method_register_search_result_selection()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_register_search_result_selection", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(System.Nullable<int>), typeof(string), typeof(long), typeof(string), typeof(string), typeof(bool), typeof(Object), typeof(string)}, null);
  return methods;
}


/// <summary>
/// Eight parameters after Library: five strings, a bool, a long and a string, all told apart only
/// by position.
/// </summary>
public static MethodBase[] method_on_search_navigation()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_on_search_navigation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(long), typeof(string)}, null);
  return methods;
}


/// <summary>
/// Takes a string and a bool, with no callback.
/// </summary>
public static MethodBase[] method_set_search_scope()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_search_scope", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(bool)}, null);
  return methods;
}


/// <summary>
/// Takes a string and reports through Action&lt;string, UnifiedSearchResults&gt;.
/// </summary>
public static MethodBase[] method_unified_search()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unified_search", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Action<string, UnifiedSearchResults>)}, null);
  return methods;
}


/// <summary>
/// Nullable&lt;int&gt;, two bools and a string, with no callback.
/// </summary>
public static MethodBase[] method_publish_instant_search_event()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_publish_instant_search_event", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(System.Nullable<int>), typeof(bool), typeof(bool), typeof(string)}, null);
  return methods;
}


/// <summary>
/// Nullable&lt;int&gt; and a string, with no callback.
/// </summary>
public static MethodBase[] method_end_popup_search()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_end_popup_search", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(System.Nullable<int>), typeof(string)}, null);
  return methods;
}


/// <summary>
/// Identical parameter list to method_unified_search_autocomplete below; the two differ only in the
/// helper name.
/// </summary>
public static MethodBase[] method_popup_unified_search_autocomplete()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_popup_unified_search_autocomplete", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AutocompleteParameters), typeof(Action<string, UnifiedAutocompleteSearchResults>)}, null);
  return methods;
}


/// <summary>
/// Takes the AutocompleteParameters that method_new_autocomplete_parameters is named to create.
/// </summary>
public static MethodBase[] method_unified_search_autocomplete()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unified_search_autocomplete", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AutocompleteParameters), typeof(Action<string, UnifiedAutocompleteSearchResults>)}, null);
  return methods;
}


/// <summary>
/// Takes only the Library. A factory-style helper like this can only hand back its result as the
/// invoked method's return value.
/// </summary>
public static MethodBase[] method_new_autocomplete_parameters()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_new_autocomplete_parameters", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library)}, null);
  return methods;
}


/// <summary>
/// Percent preference as a double; its getter counterpart reports through Action&lt;double&gt;.
/// </summary>
public static MethodBase[] method_set_listen_later_percent_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_listen_later_percent_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(double), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Duration preference as an int; its getter counterpart reports through Action&lt;int&gt;.
/// </summary>
public static MethodBase[] method_set_listen_later_duration_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_listen_later_duration_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(int), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Read half of the percent preference; takes no value, only the callback.
/// </summary>
public static MethodBase[] method_get_listen_later_percent_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_listen_later_percent_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<double>)}, null);
  return methods;
}


/// <summary>
/// Read half of the duration preference; takes no value, only the callback.
/// </summary>
public static MethodBase[] method_get_listen_later_duration_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_listen_later_duration_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<int>)}, null);
  return methods;
}


/// <summary>
/// The new preference is passed as a string, even though it is read back through the MqaPreference
/// property.
/// </summary>
public static MethodBase[] method_set_mqa_content_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_mqa_content_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// The preference is passed as a string, although property_get_prefer_edited_versions reads
/// PreferEditedVersions.
/// </summary>
public static MethodBase[] method_set_edited_content_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_edited_content_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// The preference is passed as a string; property_get_preferred_streaming_service reads the current
/// value.
/// </summary>
public static MethodBase[] method_set_streaming_service_content_preference()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_streaming_service_content_preference", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;AlbumBase&gt;; a helper whose parameter could not accept an
/// IList&lt;AlbumBase&gt; would not be found.
/// </summary>
public static MethodBase[] method_report_junk_content()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_report_junk_content", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Two strings come before the Action&lt;string, SkippedFiles&gt; callback, and only their order
/// tells them apart.
/// </summary>
public static MethodBase[] method_get_skipped_files()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_skipped_files", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(string), typeof(string), typeof(Action<string, SkippedFiles>)}, null);
  return methods;
}


/// <summary>
/// Factory taking only Library; method_perform_maintenance below takes the LibraryMaintenance type
/// named here.
/// </summary>
public static MethodBase[] method_new_library_maintenance()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_new_library_maintenance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library)}, null);
  return methods;
}


/// <summary>
/// Takes a LibraryMaintenance and reports through Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_perform_maintenance()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_perform_maintenance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(LibraryMaintenance), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;string, LibraryMaintenanceInfo&gt;.
/// </summary>
public static MethodBase[] method_get_maintenance_info()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_maintenance_info", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string, LibraryMaintenanceInfo>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;TrackBase&gt; and reports IList&lt;TrackLite&gt; through a callback that also
/// carries a string.
/// </summary>
public static MethodBase[] method_get_tracklites()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_tracklites", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string, IList<TrackLite>>)}, null);
  return methods;
}


/// <summary>
/// Sooid selects the item, and the result arrives through Action&lt;string, Tag&gt;.
/// </summary>
public static MethodBase[] method_get_tag()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_tag", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Sooid), typeof(Action<string, Tag>)}, null);
  return methods;
}


/// <summary>
/// TagBase, Profile and a string, then Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_set_tag_owner()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_tag_owner", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(TagBase), typeof(Profile), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// TagBase and a string, then Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_rename_tag()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_rename_tag", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(TagBase), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes a list of TagBase, so several tags can go in one call.
/// </summary>
public static MethodBase[] method_delete_tags()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_delete_tags", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TagBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;string&gt; and reports IList&lt;GenreLite&gt; with a string.
/// </summary>
public static MethodBase[] method_get_genrelites()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_genrelites", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<string>), typeof(Action<string, IList<GenreLite>>)}, null);
  return methods;
}


/// <summary>
/// GetGenreParameters comes before a string, and the result arrives through Action&lt;string,
/// Genre&gt;.
/// </summary>
public static MethodBase[] method_get_genre()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_genre", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(GetGenreParameters), typeof(string), typeof(Action<string, Genre>)}, null);
  return methods;
}


/// <summary>
/// Takes GetGenreParameters, the type method_new_genre_parameters is named to create.
/// </summary>
public static MethodBase[] method_get_toplevel_genres()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_toplevel_genres", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(GetGenreParameters), typeof(Action<string, ToplevelGenres>)}, null);
  return methods;
}


/// <summary>
/// Factory taking only Library.
/// </summary>
public static MethodBase[] method_new_genre_parameters()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_new_genre_parameters", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library)}, null);
  return methods;
}


/// <summary>
/// No callback; it takes a list of HistoryPlayBase and a Profile.
/// </summary>
public static MethodBase[] method_move_history()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_move_history", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<HistoryPlayBase>), typeof(Profile)}, null);
  return methods;
}


/// <summary>
/// Takes only the list of HistoryPlayBase, with no Profile and no callback.
/// </summary>
public static MethodBase[] method_delete_history()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_delete_history", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<HistoryPlayBase>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;DeletePreview&gt;, the element type that method_delete_media_preview below
/// reports, and reports IList&lt;DeleteResult&gt;.
/// </summary>
public static MethodBase[] method_delete_commit()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_delete_commit", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<DeletePreview>), typeof(Action<IList<DeleteResult>>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;long&gt; and reports IList&lt;DeletePreview&gt; through its callback; that list
/// type is what method_delete_commit accepts.
/// </summary>
public static MethodBase[] method_delete_media_preview()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_delete_media_preview", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<long>), typeof(Action<IList<DeletePreview>>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;AlbumBase&gt;, with no callback.
/// </summary>
public static MethodBase[] method_revert_album_edits()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_revert_album_edits", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;PerformerBase&gt;, with no callback.
/// </summary>
public static MethodBase[] method_revert_performer_edits()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_revert_performer_edits", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;TrackBase&gt;, with no callback.
/// </summary>
public static MethodBase[] method_revert_track_edits()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_revert_track_edits", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Works list only, no callback. Favorite, ban and unfavorite for works share this parameter list.
/// </summary>
public static MethodBase[] method_unfavorite_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unfavorite_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkBase>)}, null);
  return methods;
}


/// <summary>
/// Same list as method_unfavorite_works; only the helper name differs.
/// </summary>
public static MethodBase[] method_ban_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_ban_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkBase>)}, null);
  return methods;
}


/// <summary>
/// Same list as the other work actions.
/// </summary>
public static MethodBase[] method_favorite_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_favorite_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkBase>)}, null);
  return methods;
}


/// <summary>
/// Unlike favorite and ban, the listen-later lookups also take an Action&lt;string&gt; callback.
/// </summary>
public static MethodBase[] method_remove_listen_later_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_listen_later_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Add twin of method_remove_listen_later_tracks, with the same parameter list.
/// </summary>
public static MethodBase[] method_add_listen_later_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_add_listen_later_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes a tracks list, with no callback.
/// </summary>
public static MethodBase[] method_unfavorite_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unfavorite_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a tracks list, with no callback.
/// </summary>
public static MethodBase[] method_ban_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_ban_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a tracks list, with no callback.
/// </summary>
public static MethodBase[] method_favorite_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_favorite_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Albums list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_remove_listen_later_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_listen_later_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Albums list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_add_listen_later_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_add_listen_later_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes an albums list, with no callback.
/// </summary>
public static MethodBase[] method_ban_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_ban_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Takes an albums list, with no callback.
/// </summary>
public static MethodBase[] method_unfavorite_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unfavorite_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Takes an albums list, with no callback.
/// </summary>
public static MethodBase[] method_favorite_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_favorite_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;ListenLaterItem&gt; and a string before the callback.
/// </summary>
public static MethodBase[] method_set_listen_later_items()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_listen_later_items", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<ListenLaterItem>), typeof(string), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Performers list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_remove_listen_later_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_listen_later_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Performers list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_add_listen_later_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_add_listen_later_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes a performers list, with no callback.
/// </summary>
public static MethodBase[] method_unfavorite_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unfavorite_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a performers list, with no callback.
/// </summary>
public static MethodBase[] method_ban_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_ban_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a performers list, with no callback.
/// </summary>
public static MethodBase[] method_favorite_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_favorite_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a tracks list, with no callback; its counterpart is hide_tracks.
/// </summary>
public static MethodBase[] method_unhide_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unhide_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Takes a tracks list, with no callback.
/// </summary>
public static MethodBase[] method_hide_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_hide_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>)}, null);
  return methods;
}


/// <summary>
/// Takes an albums list, with no callback.
/// </summary>
public static MethodBase[] method_unhide_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_unhide_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Takes an albums list, with no callback.
/// </summary>
public static MethodBase[] method_hide_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_hide_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>)}, null);
  return methods;
}


/// <summary>
/// Factory taking only Library; method_edit_settings takes the LibrarySettingsEdit type named here.
/// </summary>
public static MethodBase[] method_new_settings_edit()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_new_settings_edit", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library)}, null);
  return methods;
}


/// <summary>
/// LibrarySettingsEdit plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_edit_settings()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_edit_settings", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(LibrarySettingsEdit), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;string, LibrarySettingsInfo&gt;.
/// </summary>
public static MethodBase[] method_get_settings_info()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_settings_info", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string, LibrarySettingsInfo>)}, null);
  return methods;
}


/// <summary>
/// A list of WorkBase plus a single WorkBase, then Action&lt;string&gt;; the lone item is a
/// separate parameter.
/// </summary>
public static MethodBase[] method_merge_works()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_merge_works", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkBase>), typeof(WorkBase), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;WorkMappingInfo&gt; and reports through Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_remove_work_mappings()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_work_mappings", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkMappingInfo>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Its callback is Action&lt;IList&lt;WorkLite&gt;&gt; with no string, unlike
/// method_get_tracklites.
/// </summary>
public static MethodBase[] method_get_work_lites()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_work_lites", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<WorkBase>), typeof(Action<IList<WorkLite>>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;string, WorkMappingEditInfo&gt;.
/// </summary>
public static MethodBase[] method_get_work_mapping_edit_info()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_work_mapping_edit_info", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string, WorkMappingEditInfo>)}, null);
  return methods;
}


/// <summary>
/// Same shape as method_merge_works, with PerformerBase.
/// </summary>
public static MethodBase[] method_merge_performers()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_merge_performers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>), typeof(PerformerBase), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Takes IList&lt;PerformerMappingInfo&gt; and reports through Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_remove_performer_mappings()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_performer_mappings", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerMappingInfo>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Its callback is Action&lt;IList&lt;AlbumLite&gt;&gt; with no string.
/// </summary>
public static MethodBase[] method_get_album_lites()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_album_lites", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<IList<AlbumLite>>)}, null);
  return methods;
}


/// <summary>
/// Its callback is Action&lt;IList&lt;PerformerLite&gt;&gt; with no string.
/// </summary>
public static MethodBase[] method_get_performer_lites()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_performer_lites", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<PerformerBase>), typeof(Action<IList<PerformerLite>>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;string, PerformerMappingEditInfo&gt;.
/// </summary>
public static MethodBase[] method_get_performer_mapping_edit_info()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_performer_mapping_edit_info", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string, PerformerMappingEditInfo>)}, null);
  return methods;
}


/// <summary>
/// Reports through Action&lt;string, GenreMappingEditInfo&gt;.
/// </summary>
public static MethodBase[] method_get_genre_mapping_edit_info()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_genre_mapping_edit_info", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Action<string, GenreMappingEditInfo>)}, null);
  return methods;
}


/// <summary>
/// A Guid and a string before the Action&lt;string, Folder&gt; callback.
/// </summary>
public static MethodBase[] method_get_folder()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_folder", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Guid), typeof(string), typeof(Action<string, Folder>)}, null);
  return methods;
}


/// <summary>
/// Sooid selects the target, and the result arrives through Action&lt;string,
/// FolderBrowserToplevel&gt;.
/// </summary>
public static MethodBase[] method_get_folder_browser_toplevel()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_folder_browser_toplevel", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Sooid), typeof(Action<string, FolderBrowserToplevel>)}, null);
  return methods;
}


/// <summary>
/// Tracks list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_rescan_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_rescan_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Albums list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_rescan_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_rescan_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Tracks list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_reanalyze_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_reanalyze_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Albums list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_reanalyze_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_reanalyze_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Albums list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_reidentify_albums()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_reidentify_albums", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<AlbumBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Tracks list plus Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_reidentify_tracks()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_reidentify_tracks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(IList<TrackBase>), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// AlbumBase and AuxFileBase, then Action&lt;string&gt;.
/// </summary>
public static MethodBase[] method_set_main_image()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_set_main_image", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(AlbumBase), typeof(AuxFileBase), typeof(Action<string>)}, null);
  return methods;
}


/// <summary>
/// Profile and an Object, with no callback.
/// </summary>
public static MethodBase[] method_add_recent_search()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_add_recent_search", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Object)}, null);
  return methods;
}


/// <summary>
/// Takes a RecentItem, with no Profile and no callback.
/// </summary>
public static MethodBase[] method_remove_recent()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_remove_recent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(RecentItem)}, null);
  return methods;
}


/// <summary>
/// Takes an Object instead of the Guid and string of method_get_folder, with the same callback
/// type.
/// </summary>
public static MethodBase[] method_get_folder_from_obj()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_folder_from_obj", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Object), typeof(Action<string, Folder>)}, null);
  return methods;
}


/// <summary>
/// Profile and a plain Action.
/// </summary>
public static MethodBase[] method_get_listen_later()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_listen_later", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Profile, a string and a plain Action.
/// </summary>
public static MethodBase[] method_get_recents()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_recents", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(string), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Same parameter list as method_get_recents.
/// </summary>
public static MethodBase[] method_get_profile_stats()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_profile_stats", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(string), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Profile and a plain Action, with no string.
/// </summary>
public static MethodBase[] method_get_profile_listening()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(brooexposure_BROKERLibrary).GetMethod("method_get_profile_listening", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Library), typeof(Profile), typeof(Action)}, null);
  return methods;
}


/// <summary>
/// Looks on Library itself with Instance flags, so invoking the result needs a Library as the
/// target, not as the first argument. The empty type array selects the parameterless overload.
/// </summary>
public static MethodBase[] method_simulate_corrupt_database()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(Library).GetMethod("SimulateCorruptDatabase", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{}, null);
  return methods;
}


/// <summary>
/// Instance method on Library taking Sooid, string and Sooid in that order.
/// </summary>
public static MethodBase[] method_notify_long_nav()
{
  MethodBase[] methods = new MethodBase[1];
  methods[0] = typeof(Library).GetMethod("NotifyLongNav", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Sooid), typeof(string), typeof(Sooid)}, null);
  return methods;
}


/// <summary>
/// Builds an Action&lt;Library&gt; bound to this Binding's Handler1(Object). The binding works
/// because Library converts to Object. If Handler1 is not found, GetMethod returns null and
/// CreateDelegate throws. Calling this twice adds the handler twice.
/// </summary>
public static void subscribe(Binding arg0,Object arg1) 
{
((Library)arg1).Changed += (Action<Library>)Delegate.CreateDelegate(typeof(Action<Library>), arg0, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Object)}, null));
}


/// <summary>
/// Builds a fresh delegate with the same target and method. Delegate equality compares these, so it
/// removes one earlier subscription. If nothing was subscribed, the removal leaves Changed
/// unchanged.
/// </summary>
public static void unsubscribe(Binding arg0,Object arg1) 
{
((Library)arg1).Changed -= (Action<Library>)Delegate.CreateDelegate(typeof(Action<Library>), arg0, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{typeof(Object)}, null));
}

}
