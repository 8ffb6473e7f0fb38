/*
 * Exposes album, date, performer-list and album-format objects to the Zendazo binding runtime
 * through one static adapter class per type. Every property getter takes a Binding and an untyped
 * self, casts self to the adapted type, reads a value, and wraps it with Binding.MakeDynamic. Some
 * values come from static helpers in the brooexposure_* classes and the rest straight from the
 * object's own properties. Callable members are not invoked here; the method_* and constmethod_*
 * entries return reflection handles for the runtime to call. The album adapter also wires the
 * album's Changed event to the binding's Handler1 through a subscribe and unsubscribe pair.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client;
using Zalsabex.Client.Models;

/// <summary>
/// Adapter for Zalsabex.Broker.Api.AlbumLite. Each member is static and keeps no state, so the same
/// adapter serves every album and binding. The getters cast self without a type check, so passing
/// any other object raises an InvalidCastException instead of returning a value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumLite {
  /// <summary>
  /// The getters from here through is_show pass the cast album to the matching
  /// brooexposure_BROKERAlbumLite helper and wrap its result. This adapter does not read the
  /// album's fields for these values. Whatever those helpers compute is what the runtime sees.
  /// </summary>
  public static Value property_get_is_local_and_mixed(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_local_and_mixed ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_local(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_local ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_kkbox(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_kkbox ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_qobuz(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_qobuz ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_tidal(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_tidal ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_listen_later(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_listen_later ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_banned(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_banned ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_favorite(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_favorite ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_has_image(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_has_image ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_imageobj(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_imageobj ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_image(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_image ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_release_year(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_release_year ((Zalsabex.Broker.Api.AlbumLite)self));
  /// <summary>
  /// import_date goes through the helper. raw_import_date further down reads ImportDate directly,
  /// so the two can differ by whatever the helper does to the stored value.
  /// </summary>
  public static Value property_get_import_date(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_import_date ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_editorial_rating(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_editorial_rating ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_profile_rating(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_profile_rating ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_rating(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_rating ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_date(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_date ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_performed_by(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_performed_by ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_performed_by_links(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_performed_by_links ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_compact_format(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_compact_format ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_jazz_or_vocal(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_jazz_or_vocal ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_classical(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_classical ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_smart_split_title(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_smart_split_title ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_performedby_filter_key(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_performedby_filter_key ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_filter_key(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_filter_key ((Zalsabex.Broker.Api.AlbumLite)self));
  /// <summary>
  /// title is the helper's result. The unconverted Title property is exposed separately as
  /// raw_title.
  /// </summary>
  public static Value property_get_title(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_title ((Zalsabex.Broker.Api.AlbumLite)self));
  public static Value property_get_is_show(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumLite.property_get_is_show ((Zalsabex.Broker.Api.AlbumLite)self));
  /// <summary>
  /// From here to the end of the getters, each value is read directly from a property of the album
  /// and wrapped as it is, with no helper in between.
  /// </summary>
  public static Value property_get_version(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Version);
  public static Value property_get_type(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Type);
  public static Value property_get_tags(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Tags);
  public static Value property_get_sort_key(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).SortKey);
  public static Value property_get_show_venue_state(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowVenueState);
  public static Value property_get_show_venue_name(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowVenueName);
  public static Value property_get_show_venue_country(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowVenueCountry);
  public static Value property_get_show_venue_city(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowVenueCity);
  public static Value property_get_show_performance_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowPerformanceDate);
  public static Value property_get_show_notes(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ShowNotes);
  public static Value property_get_zalsabex_album_id(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ZalsabexAlbumId);
  public static Value property_get_release_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ReleaseDate);
  public static Value property_get_recording_start_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).RecordingStartDate);
  public static Value property_get_recording_end_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).RecordingEndDate);
  /// <summary>
  /// The runtime name is raw_title, but the value is the album's Title property. The helper-based
  /// title getter above is the other path to the same field.
  /// </summary>
  public static Value property_get_raw_title(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Title);
  public static Value property_get_raw_import_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ImportDate);
  public static Value property_get_popularity(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Popularity);
  public static Value property_get_performed_by_sort_key(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).PerformedBySortKey);
  public static Value property_get_original_release_date(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).OriginalReleaseDate);
  public static Value property_get_media_count(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).MediaCount);
  public static Value property_get_max_media_number(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).MaxMediaNumber);
  public static Value property_get_main_performers(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).MainPerformers);
  public static Value property_get_loudness_range(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).LoudnessRange);
  public static Value property_get_library_album_id(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).LibraryAlbumId);
  public static Value property_get_labels(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Labels);
  public static Value property_get_is_various_artists(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsVariousArtists);
  public static Value property_get_is_pick(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsPick);
  public static Value property_get_is_live(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsLive);
  public static Value property_get_is_identified(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsIdentified);
  public static Value property_get_is_export_supported(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsExportSupported);
  public static Value property_get_is_duplicate(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsDuplicate);
  public static Value property_get_is_compilation(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsCompilation);
  public static Value property_get_is_bootleg(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).IsBootleg);
  public static Value property_get_genres(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Genres);
  public static Value property_get_genreobjects(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).GenreObjects);
  public static Value property_get_discs(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).Discs);
  public static Value property_get_content_source(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ContentSource);
  public static Value property_get_contains_explicit_content(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).ContainsExplicitContent);
  public static Value property_get_album_format(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumLite)self).AlbumFormat);
  /// <summary>
  /// The runtime asks for get_last_played_time under both a method_ and a constmethod_ name. Both
  /// lookups resolve the same static helper, constmethod_get_last_played_time, which takes an album
  /// and a Profile. The lookup uses exact parameter types, so the helper's signature must match
  /// them precisely. If nothing matches, GetMethod returns null and the returned one-element array
  /// holds that null.
  /// </summary>
  public static MethodBase[] method_get_last_played_time() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("constmethod_get_last_played_time", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(Zalsabex.Broker.Api.Profile) }, null)
  };
  /// <summary>
  /// Resolves the same helper as method_get_last_played_time. The runtime therefore finds an
  /// identical target whichever of the two names it uses.
  /// </summary>
  public static MethodBase[] constmethod_get_last_played_time() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("constmethod_get_last_played_time", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(Zalsabex.Broker.Api.Profile) }, null)
  };
  /// <summary>
  /// Mirrors the last-played-time pair. It resolves constmethod_get_play_count taking (AlbumLite,
  /// Profile), and the constmethod_ twin below returns the same handle.
  /// </summary>
  public static MethodBase[] method_get_play_count() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("constmethod_get_play_count", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(Zalsabex.Broker.Api.Profile) }, null)
  };
  public static MethodBase[] constmethod_get_play_count() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("constmethod_get_play_count", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(Zalsabex.Broker.Api.Profile) }, null)
  };
  /// <summary>
  /// Resolves a static helper that takes the album plus an IList&lt;AlbumLite&gt;. The declared
  /// parameter must be that exact interface type, because a parameter typed as
  /// List&lt;AlbumLite&gt; or IEnumerable&lt;AlbumLite&gt; would not match this lookup.
  /// </summary>
  public static MethodBase[] method_set_primary_duplicate() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("method_set_primary_duplicate", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(IList<Zalsabex.Broker.Api.AlbumLite>) }, null)
  };
  /// <summary>
  /// The only mutating helper here that takes just the album, with no extra argument and no
  /// Action&lt;string&gt; parameter.
  /// </summary>
  public static MethodBase[] method_remove_duplicate() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("method_remove_duplicate", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null)
  };
  /// <summary>
  /// Resolves the helper signature (AlbumLite, bool, Action&lt;string&gt;). set_is_favorite below
  /// uses the same shape. The Action&lt;string&gt; is passed through to the helper, and this
  /// adapter never invokes it.
  /// </summary>
  public static MethodBase[] method_set_is_banned() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("method_set_is_banned", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(bool), typeof(Action<string>) }, null)
  };
  public static MethodBase[] method_set_is_favorite() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("method_set_is_favorite", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(bool), typeof(Action<string>) }, null)
  };
  /// <summary>
  /// The rating parameter is looked up as Nullable&lt;int&gt;. A helper declared with a plain int
  /// would not be found, and this entry would then hold null.
  /// </summary>
  public static MethodBase[] method_set_profile_rating() => new MethodBase[] {
    typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumLite).GetMethod("method_set_profile_rating", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite), typeof(Nullable<int>), typeof(Action<string>) }, null)
  };
  /// <summary>
  /// Builds an Action&lt;AlbumLite&gt; bound to this binding instance and pointing at
  /// Binding.Handler1(object), then adds it to the album's Changed event. The delegate's AlbumLite
  /// parameter can target a method taking object because reference-type parameters are
  /// contravariant in delegate binding. Each call adds another handler, so subscribing twice makes
  /// Handler1 run twice per change.
  /// </summary>
  public static void subscribe(Binding binding, object self_) {
    ((Zalsabex.Broker.Api.AlbumLite)self_).Changed += (Action<Zalsabex.Broker.Api.AlbumLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AlbumLite>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
  }
  /// <summary>
  /// Creates a fresh delegate with the same target and method as the one in subscribe. Event
  /// removal matches delegates by equality, so this detaches one earlier subscription for the same
  /// binding. It must be given the same binding object that was subscribed, otherwise the target
  /// differs and nothing is removed.
  /// </summary>
  public static void unsubscribe(Binding binding, object self_) {
    ((Zalsabex.Broker.Api.AlbumLite)self_).Changed -= (Action<Zalsabex.Broker.Api.AlbumLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AlbumLite>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(Object) }, null));
  }
}

/// <summary>
/// Adapter for Zalsabex.NullDate. The first getters go through brooexposure_NullDate helpers;
/// is_valid, is_empty and any_empty read the date's own members.
/// </summary>
public static class TypeAdapter_Zalsabex_NullDate {
  /// <summary>
  /// days_ago, as_int, day, month and year are all computed by brooexposure_NullDate helpers from
  /// the cast date. This adapter does no date arithmetic of its own.
  /// </summary>
  public static Value property_get_days_ago(Binding b, object self) => b.MakeDynamic (brooexposure_NullDate.property_get_days_ago ((Zalsabex.NullDate)self));
  public static Value property_get_as_int(Binding b, object self) => b.MakeDynamic (brooexposure_NullDate.property_get_as_int ((Zalsabex.NullDate)self));
  public static Value property_get_day(Binding b, object self) => b.MakeDynamic (brooexposure_NullDate.property_get_day ((Zalsabex.NullDate)self));
  public static Value property_get_month(Binding b, object self) => b.MakeDynamic (brooexposure_NullDate.property_get_month ((Zalsabex.NullDate)self));
  public static Value property_get_year(Binding b, object self) => b.MakeDynamic (brooexposure_NullDate.property_get_year ((Zalsabex.NullDate)self));
  public static Value property_get_is_valid(Binding b, object self) => b.MakeDynamic (((Zalsabex.NullDate)self).IsValid);
  public static Value property_get_is_empty(Binding b, object self) => b.MakeDynamic (((Zalsabex.NullDate)self).IsEmpty);
  public static Value property_get_any_empty(Binding b, object self) => b.MakeDynamic (((Zalsabex.NullDate)self).AnyEmpty);
  /// <summary>
  /// Unlike the album entries, this resolves an instance method, NullDate.AddDays(int), so the
  /// runtime must invoke it with a date as the target. The lookup requires exactly one int
  /// parameter, so an overload taking long or double would not be picked.
  /// </summary>
  public static MethodBase[] method_add_days() => new MethodBase[] {
    typeof(Zalsabex.NullDate).GetMethod("AddDays", BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(int) }, null)
  };
  /// <summary>
  /// Returns the same AddDays handle as method_add_days. The runtime gets one target under either
  /// name.
  /// </summary>
  public static MethodBase[] constmethod_add_days() => new MethodBase[] {
    typeof(Zalsabex.NullDate).GetMethod("AddDays", BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic, null, new Type[] { typeof(int) }, null)
  };
}

/// <summary>
/// Adapter for a DataList of PerformerLite. It exposes only the list's loading flag.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DataList_bt_1l_Zalsabex_Broker_Api_PerformerLite_l {
  /// <summary>
  /// Reads IsLoading directly from the cast list. A list of any other element type fails the cast,
  /// because generic instantiations with different type arguments are distinct types.
  /// </summary>
  public static Value property_get_is_loading(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)self).IsLoading);
}

/// <summary>
/// Adapter for Zalsabex.Broker.Api.AlbumFormat, the type of the value that the album's album_format
/// getter exposes directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumFormat {
  /// <summary>
  /// compact_string and is_lossless come from brooexposure_BROKERAlbumFormat helpers. The remaining
  /// getters in this adapter read the format's own properties directly.
  /// </summary>
  public static Value property_get_compact_string(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumFormat.property_get_compact_string ((Zalsabex.Broker.Api.AlbumFormat)self));
  public static Value property_get_is_lossless(Binding b, object self) => b.MakeDynamic (brooexposure_BROKERAlbumFormat.property_get_is_lossless ((Zalsabex.Broker.Api.AlbumFormat)self));
  /// <summary>
  /// sample_rate and mqa_sample_rate are read from two separate properties, SampleRate and
  /// MQASampleRate. Neither one is derived from the other in this adapter.
  /// </summary>
  public static Value property_get_sample_rate(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).SampleRate);
  public static Value property_get_mqa_sample_rate(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).MQASampleRate);
  public static Value property_get_is_mixed(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).IsMixed);
  public static Value property_get_format(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).Format);
  public static Value property_get_channels(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).Channels);
  public static Value property_get_bits_per_sample(Binding b, object self) => b.MakeDynamic (((Zalsabex.Broker.Api.AlbumFormat)self).BitsPerSample);
}
