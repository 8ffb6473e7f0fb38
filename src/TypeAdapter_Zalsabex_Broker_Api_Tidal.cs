/*
 * Exposes a Tidal object to the Zendazo.Runtime binding layer through three kinds of static entry
 * points. Property getters cast the untyped object to Tidal and wrap the value with
 * binding.MakeDynamic, some through static helpers on brooexposure_BROKERTidal and some by reading
 * Tidal directly. Method entries return a one-element MethodBase array located by reflection:
 * either a static helper whose first parameter is the Tidal instance, or an argument-free instance
 * method on Tidal itself. subscribe and unsubscribe attach and detach the binding's Handler1 on
 * the Tidal Changed event, and they pair up only when called with the same binding.
 */
using System;
using Zendazo.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Tidal
{
  /// <summary>
  /// The first four getters route through static helpers on brooexposure_BROKERTidal, passing the
  /// Tidal as argument, instead of reading a Tidal property. An obj of the wrong type throws
  /// InvalidCastException at the cast, while a null obj passes through to the helper as is.
  /// </summary>
  public static Value property_get_trial_days_left(Zendazo.Runtime.Binding binding, object obj)
  {
    // The helper's return value is handed to MakeDynamic unchanged, so the helper, not this
    // adapter, decides the value type the binding sees.
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERTidal.property_get_trial_days_left((Zalsabex.Broker.Api.Tidal)obj));
  }
  public static Value property_get_is_trial(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERTidal.property_get_is_trial((Zalsabex.Broker.Api.Tidal)obj));
  }
  public static Value property_get_has_error(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERTidal.property_get_has_error((Zalsabex.Broker.Api.Tidal)obj));
  }
  public static Value property_get_is_logged_in(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERTidal.property_get_is_logged_in((Zalsabex.Broker.Api.Tidal)obj));
  }
  /// <summary>
  /// From here the getters read Tidal properties directly. A null obj survives the cast but throws
  /// NullReferenceException on the member access, and a non-Tidal obj throws InvalidCastException.
  /// </summary>
  public static Value property_get_username(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).Username);
  }
  public static Value property_get_tidal_max_enabled(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).TidalMaxEnabled);
  }
  public static Value property_get_supports_masters(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).SupportsMasters);
  }
  public static Value property_get_supports_genre_browsing(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).SupportsGenreBrowsing);
  }
  public static Value property_get_supports_desired_stream_format(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).SupportsDesiredStreamFormat);
  }
  public static Value property_get_login_status(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).LoginStatus);
  }
  public static Value property_get_favorites_limit_item_type(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).FavoritesLimitItemType);
  }
  public static Value property_get_favorites_limit_bump(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).FavoritesLimitBump);
  }
  /// <summary>
  /// DesiredStreamFormat is only read here. Changing it goes through
  /// method_set_desired_stream_format further down, since this adapter defines no property setters.
  /// </summary>
  public static Value property_get_desired_stream_format(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).DesiredStreamFormat);
  }
  public static Value property_get_available_desired_stream_format(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Tidal)obj).AvailableDesiredStreamFormat);
  }
  /// <summary>
  /// Each lookup names the helper, asks for public or non-public static members and passes the
  /// exact parameter list, so those types fix which overload is chosen. If no helper matches,
  /// GetMethod returns null and the array's single entry is null. Here the parameters after the
  /// Tidal are two ints and a callback taking a string and a PartialList&lt;TrackLite&gt;.
  /// </summary>
  public static MethodBase[] method_get_rising_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_rising_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  /// <summary>
  /// Same shape as the track lookup, except the callback takes PartialList&lt;AlbumLite&gt;. The
  /// rising, top, recommended, new and favorite album lookups all share this signature.
  /// </summary>
  public static MethodBase[] method_get_rising_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_rising_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  public static MethodBase[] method_get_top_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_top_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  public static MethodBase[] method_get_top_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_top_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  public static MethodBase[] method_get_recommended_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_recommended_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  public static MethodBase[] method_get_recommended_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_recommended_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  public static MethodBase[] method_get_new_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_new_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  public static MethodBase[] method_get_new_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_new_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  /// <summary>
  /// Genre lookups insert a TidalGenre between the Tidal and the two ints, such as one delivered by
  /// the callback of method_get_genres. The track, album and playlist variants differ only in the
  /// PartialList element type.
  /// </summary>
  public static MethodBase[] method_get_genre_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_genre_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(Zalsabex.Broker.Api.TidalGenre), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  public static MethodBase[] method_get_genre_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_genre_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(Zalsabex.Broker.Api.TidalGenre), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  public static MethodBase[] method_get_genre_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_genre_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(Zalsabex.Broker.Api.TidalGenre), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  /// <summary>
  /// Unlike the paged lookups, the genre list helper takes no ints, and its callback receives a
  /// QuameRio.ListDataSource&lt;TidalGenre&gt; rather than a PartialList. method_get_moods below
  /// has the same shape for TidalMood.
  /// </summary>
  public static MethodBase[] method_get_genres()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(System.Action<string,QuameRio.ListDataSource<Zalsabex.Broker.Api.TidalGenre>>)}, null)};
  }
  /// <summary>
  /// From here most playlist lookups share one signature: the Tidal, two ints, and a callback
  /// taking a string and a PartialList&lt;Playlist&gt;. Only method_get_mood_playlists and
  /// method_get_moods differ.
  /// </summary>
  public static MethodBase[] method_get_forgotten_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_forgotten_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_justupdated_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_justupdated_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_hires_headphone_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_hires_headphone_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  /// <summary>
  /// The TidalMood parameter sits where the TidalGenre does in the genre lookups, ahead of the two
  /// ints.
  /// </summary>
  public static MethodBase[] method_get_mood_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_mood_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(Zalsabex.Broker.Api.TidalMood), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_moods()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_moods", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(System.Action<string,QuameRio.ListDataSource<Zalsabex.Broker.Api.TidalMood>>)}, null)};
  }
  /// <summary>
  /// History and daily mixes come back as PartialList&lt;Playlist&gt;, the same element type as the
  /// curated playlists, with no mix-specific type in the signature.
  /// </summary>
  public static MethodBase[] method_get_history_mixes()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_history_mixes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_daily_mixes()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_daily_mixes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_essential_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_essential_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_popular_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_popular_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_exclusive_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_exclusive_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_recommended_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_recommended_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  public static MethodBase[] method_get_new_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_new_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>)}, null)};
  }
  /// <summary>
  /// The favorite lookups cover tracks, albums and artists, the last with PerformerLite as its
  /// element type. All three keep the order Tidal, int, int, callback.
  /// </summary>
  public static MethodBase[] method_get_favorite_tracks()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_favorite_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>)}, null)};
  }
  public static MethodBase[] method_get_favorite_albums()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_favorite_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)};
  }
  public static MethodBase[] method_get_favorite_artists()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_get_favorite_artists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(int), typeof(int), typeof(System.Action<string,Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>)}, null)};
  }
  /// <summary>
  /// Setting the stream format takes a TidalStreamFormat and a callback that receives only a
  /// string, with no result object, unlike the list lookups.
  /// </summary>
  public static MethodBase[] method_set_desired_stream_format()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_set_desired_stream_format", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(Zalsabex.Broker.Api.TidalStreamFormat), typeof(System.Action<string>)}, null)};
  }
  /// <summary>
  /// method_set_disabled takes a bool and the same string-only callback shape as the format setter.
  /// </summary>
  public static MethodBase[] method_set_disabled()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_set_disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(bool), typeof(System.Action<string>)}, null)};
  }
  /// <summary>
  /// The retry lookup takes only the string callback, with no arguments besides the Tidal.
  /// </summary>
  public static MethodBase[] method_retry_oauth()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_retry_oauth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(System.Action<string>)}, null)};
  }
  /// <summary>
  /// Starting OAuth takes a string argument and two callbacks, one taking two strings and one
  /// taking a single string. Both delegate types are part of the exact signature, so swapping their
  /// order in the helper would make this lookup return a null entry.
  /// </summary>
  public static MethodBase[] method_start_oauth()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERTidal).GetMethod("method_start_oauth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Tidal), typeof(string), typeof(System.Action<string,string>), typeof(System.Action<string>)}, null)};
  }
  /// <summary>
  /// This lookup and the three after it target parameterless instance methods on Tidal
  /// (Type.EmptyTypes with BindingFlags.Instance). Any caller invoking them must pass the Tidal as
  /// the invocation target, not as the first argument the way the static helpers above take it.
  /// </summary>
  public static MethodBase[] method_sync_playlists()
  {
    return new MethodBase[] {typeof(Zalsabex.Broker.Api.Tidal).GetMethod("SyncPlaylists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)};
  }
  public static MethodBase[] method_sync_library()
  {
    return new MethodBase[] {typeof(Zalsabex.Broker.Api.Tidal).GetMethod("SyncLibrary", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)};
  }
  public static MethodBase[] method_clear_userfeed_cache()
  {
    return new MethodBase[] {typeof(Zalsabex.Broker.Api.Tidal).GetMethod("ClearUserFeedCache", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)};
  }
  /// <summary>
  /// ClearLogin is the only login-related entry here that is an instance method with no callback;
  /// starting and retrying OAuth go through static helpers with string callbacks.
  /// </summary>
  public static MethodBase[] method_clear_login()
  {
    return new MethodBase[] {typeof(Zalsabex.Broker.Api.Tidal).GetMethod("ClearLogin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)};
  }
  /// <summary>
  /// Builds an Action&lt;Tidal&gt; delegate closed over the binding and pointing at
  /// Binding.Handler1(object). This binding is allowed because a delegate with a reference-type
  /// parameter can bind to a method taking a base type, so each Changed raise passes the Tidal to
  /// Handler1 as object. Subscribing twice with the same binding adds the handler twice.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
  {
    ((Zalsabex.Broker.Api.Tidal)obj).Changed += (System.Action<Zalsabex.Broker.Api.Tidal>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Tidal>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
  /// <summary>
  /// Removal works even though a new delegate is created, because delegate equality compares target
  /// and method, and the binding and Handler1 here match those added by subscribe. If the same
  /// binding subscribed twice, one call removes only one copy; with no matching entry, -= leaves
  /// Changed unchanged.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
  {
    ((Zalsabex.Broker.Api.Tidal)obj).Changed -= (System.Action<Zalsabex.Broker.Api.Tidal>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Tidal>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
