/*
 * Exposes properties of several broker and status types to a dynamic binding layer through static
 * adapter classes, one per concrete type. For the folder browser it also exposes a method lookup
 * and a change event. Each getter casts the untyped object to its type and reads either a property
 * or a derived value from a matching brooexposure helper, then hands the result to
 * Binding.MakeDynamic. Each setter works the other way: Binding.CoerceValue converts the incoming
 * Value to the property's declared type, and the result is cast and stored. The adapters hold no
 * state; everything they touch lives on the passed object or the Binding.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client;

/// <summary>
/// Status is read-only here: its single value comes from brooexposure_Status.property_get_value,
/// called with the cast Status, and no setter is offered.
/// </summary>
public static class TypeAdapter_Base_Status {
  /// <summary>
  /// The cast throws InvalidCastException if obj is not a Base.Status; whatever the helper returns
  /// is passed to MakeDynamic unchanged.
  /// </summary>
  public static Value property_get_value( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_Status.property_get_value( (Base.Status)obj ) );
  }
}

/// <summary>
/// Lyrics mixes three derived, get-only values computed by brooexposure_BROKERLyrics with three
/// plain string properties (Text, Publisher, Author) that can be both read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Lyrics {
  /// <summary>
  /// The value is computed by the helper from the whole Lyrics object rather than read from a
  /// stored property, so this adapter offers no matching setter.
  /// </summary>
  public static Value property_get_lyrics_sooid( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERLyrics.property_get_lyrics_sooid( (Zalsabex.Broker.Api.Lyrics)obj ) );
  }
  /// <summary>
  /// Like lyrics_sooid and lrc_lines, this is a helper-derived value, distinct from the raw text
  /// read by property_get_text below.
  /// </summary>
  public static Value property_get_text_without_blanklines( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERLyrics.property_get_text_without_blanklines( (Zalsabex.Broker.Api.Lyrics)obj ) );
  }
  public static Value property_get_lrc_lines( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERLyrics.property_get_lrc_lines( (Zalsabex.Broker.Api.Lyrics)obj ) );
  }
  /// <summary>
  /// Plain property reads cast obj and access the member directly; a null obj passes the reference
  /// cast and then fails with NullReferenceException on the member access.
  /// </summary>
  public static Value property_get_text( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.Lyrics)obj).Text );
  }
  public static Value property_get_publisher( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.Lyrics)obj).Publisher );
  }
  public static Value property_get_author( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.Lyrics)obj).Author );
  }
  /// <summary>
  /// CoerceValue is asked for typeof(string) and its object result is cast back to string. A null
  /// result is stored as null, while a result of any other type throws InvalidCastException before
  /// the property changes.
  /// </summary>
  public static void property_set_text( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.Lyrics)obj).Text = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_publisher( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.Lyrics)obj).Publisher = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_author( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.Lyrics)obj).Author = (string)bnd.CoerceValue( arg, typeof(string) );
  }
}

/// <summary>
/// The folder browser top level exposes two read-only collections and a reflective handle on its
/// Discard method. It also has a pair of calls that attach the Binding to its Changed event and
/// detach it again.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FolderBrowserToplevel {
  /// <summary>
  /// There is no setter for either collection, so script-side code can read RootFolders and
  /// FavoriteFolders but never replace them through this adapter.
  /// </summary>
  public static Value property_get_root_folders( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.FolderBrowserToplevel)obj).RootFolders );
  }
  public static Value property_get_favorite_folders( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.FolderBrowserToplevel)obj).FavoriteFolders );
  }
  /// <summary>
  /// Builds a new one-element array on every call, holding the Discard method of
  /// FolderBrowserToplevel as a MethodBase.
  /// </summary>
  public static MethodBase[] method_discard() {
    var ret = new MethodBase[1];
    // The empty Type array restricts the lookup to a parameterless instance Discard of any
    // visibility. If no such method exists, GetMethod returns null and the array's only slot holds
    // null.
    ret[0] = typeof(Zalsabex.Broker.Api.FolderBrowserToplevel).GetMethod( "Discard", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{}, null );
    return ret;
  }
  /// <summary>
  /// Builds an Action&lt;FolderBrowserToplevel&gt; bound to this Binding's Handler1(object) and
  /// adds it to Changed; the object parameter accepts the FolderBrowserToplevel the event passes.
  /// Each call adds another handler, so after two calls a single raise of Changed invokes Handler1
  /// twice.
  /// </summary>
  public static void subscribe( Binding bnd, object obj ) {
    ((Zalsabex.Broker.Api.FolderBrowserToplevel)obj).Changed += (Action<Zalsabex.Broker.Api.FolderBrowserToplevel>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.FolderBrowserToplevel>), bnd, typeof(Binding).GetMethod( "Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(object)}, null))
;
  }
  /// <summary>
  /// Rebuilds a delegate with the same target and method as subscribe. Delegates compare equal on
  /// target and method, so -= removes one earlier subscription made with the same bnd. Example: two
  /// subscribe calls then one unsubscribe leave one handler attached, and unsubscribe with no prior
  /// subscribe leaves Changed as it was. If Handler1(object) is not found, CreateDelegate throws
  /// ArgumentNullException here and in subscribe.
  /// </summary>
  public static void unsubscribe( Binding bnd, object obj ) {
    ((Zalsabex.Broker.Api.FolderBrowserToplevel)obj).Changed -= (Action<Zalsabex.Broker.Api.FolderBrowserToplevel>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.FolderBrowserToplevel>), bnd, typeof(Binding).GetMethod( "Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(object)}, null))
;
  }
}

/// <summary>
/// Search results pair a state value with a list of autocomplete entries; both are plain properties
/// with a getter and a setter each.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_UnifiedAutocompleteSearchResults {
  public static Value property_get_search_result_state( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults)obj).SearchResultState );
  }
  public static Value property_get_autocomplete_results( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults)obj).AutocompleteResults );
  }
  public static void property_set_search_result_state( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults)obj).SearchResultState = (Zalsabex.Broker.Api.SearchResultState)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.SearchResultState) );
  }
  /// <summary>
  /// CoerceValue receives the closed generic type DataList&lt;AutocompleteResult&gt;, and the cast
  /// that follows requires the coerced object to be compatible with exactly that type; otherwise
  /// InvalidCastException is thrown and AutocompleteResults keeps its old value.
  /// </summary>
  public static void property_set_autocomplete_results( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults)obj).AutocompleteResults = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutocompleteResult>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutocompleteResult>) );
  }
}

/// <summary>
/// An autocomplete result carries seven typed slots (work, track, tag, playlist, performer, genre,
/// album), each with a getter and a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AutocompleteResult {
  public static Value property_get_work( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Work );
  }
  public static Value property_get_track( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Track );
  }
  public static Value property_get_tag( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Tag );
  }
  public static Value property_get_playlist( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Playlist );
  }
  public static Value property_get_performer( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Performer );
  }
  public static Value property_get_genre( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Genre );
  }
  public static Value property_get_album( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.AutocompleteResult)obj).Album );
  }
  /// <summary>
  /// Each setter coerces to its own slot's type, WorkLite here and BrowserGenre for genre, so a
  /// value must convert to that slot's type before the cast succeeds.
  /// </summary>
  public static void property_set_work( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Work = (Zalsabex.Broker.Api.WorkLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.WorkLite) );
  }
  public static void property_set_track( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Track = (Zalsabex.Broker.Api.TrackLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.TrackLite) );
  }
  public static void property_set_tag( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Tag = (Zalsabex.Broker.Api.Tag)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.Tag) );
  }
  public static void property_set_playlist( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Playlist = (Zalsabex.Broker.Api.Playlist)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.Playlist) );
  }
  public static void property_set_performer( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Performer = (Zalsabex.Broker.Api.PerformerLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.PerformerLite) );
  }
  public static void property_set_genre( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Genre = (Zalsabex.Broker.Api.BrowserGenre)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.BrowserGenre) );
  }
  public static void property_set_album( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.AutocompleteResult)obj).Album = (Zalsabex.Broker.Api.AlbumLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.AlbumLite) );
  }
}

/// <summary>
/// A gap track holds three string properties, each readable and writable. The snake_case adapter
/// name maps to the PascalCase property, for example zalsabex_track_id to ZalsabexTrackId.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DropGapTrack {
  public static Value property_get_title( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropGapTrack)obj).Title );
  }
  public static Value property_get_zalsabex_track_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropGapTrack)obj).ZalsabexTrackId );
  }
  public static Value property_get_album_title( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropGapTrack)obj).AlbumTitle );
  }
  public static void property_set_title( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropGapTrack)obj).Title = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_zalsabex_track_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropGapTrack)obj).ZalsabexTrackId = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_album_title( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropGapTrack)obj).AlbumTitle = (string)bnd.CoerceValue( arg, typeof(string) );
  }
}

/// <summary>
/// DropEssential has one helper-derived image value with no setter, alongside four string
/// properties that can be read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DropEssential {
  /// <summary>
  /// The image is computed by brooexposure_BROKERDropEssential from the cast object; it is separate
  /// from image_url, which reads and writes the stored ImageUrl string.
  /// </summary>
  public static Value property_get_image( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDropEssential.property_get_image( (Zalsabex.Broker.Api.DropEssential)obj ) );
  }
  public static Value property_get_zalsabex_track_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropEssential)obj).ZalsabexTrackId );
  }
  public static Value property_get_image_url( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropEssential)obj).ImageUrl );
  }
  public static Value property_get_drop_track_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropEssential)obj).DropTrackId );
  }
  public static Value property_get_drop_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DropEssential)obj).DropId );
  }
  public static void property_set_zalsabex_track_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropEssential)obj).ZalsabexTrackId = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_image_url( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropEssential)obj).ImageUrl = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_drop_track_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropEssential)obj).DropTrackId = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_drop_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DropEssential)obj).DropId = (string)bnd.CoerceValue( arg, typeof(string) );
  }
}

/// <summary>
/// OneBox_Stub exposes six readable values, five of them writable; onebox has only a getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_Stub {
  public static Value property_get_reason( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).Reason );
  }
  public static Value property_get_performer( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).Performer );
  }
  public static Value property_get_onebox_type( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).OneBoxType );
  }
  /// <summary>
  /// OneBox is read here but never assigned by this adapter, unlike the other five members of the
  /// stub.
  /// </summary>
  public static Value property_get_onebox( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).OneBox );
  }
  public static Value property_get_object_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).ObjectId );
  }
  public static Value property_get_album( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_Stub)obj).Album );
  }
  public static void property_set_reason( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_Stub)obj).Reason = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_performer( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_Stub)obj).Performer = (Zalsabex.Broker.Api.PerformerLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.PerformerLite) );
  }
  public static void property_set_onebox_type( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_Stub)obj).OneBoxType = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  /// <summary>
  /// ObjectId is coerced to System.Sooid and cast back. If that type is a struct, the cast is an
  /// unboxing, and a null coercion result throws NullReferenceException.
  /// </summary>
  public static void property_set_object_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_Stub)obj).ObjectId = (System.Sooid)bnd.CoerceValue( arg, typeof(System.Sooid) );
  }
  public static void property_set_album( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_Stub)obj).Album = (Zalsabex.Broker.Api.AlbumLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.AlbumLite) );
  }
}

/// <summary>
/// DailyPicksBox has the most members in this file: five get-only values derived by
/// brooexposure_BROKERDailyPicksBox, plus eleven stored properties with both a getter and a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DailyPicksBox {
  public static Value property_get_display_artists( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDailyPicksBox.property_get_display_artists( (Zalsabex.Broker.Api.DailyPicksBox)obj ) );
  }
  public static Value property_get_genres( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDailyPicksBox.property_get_genres( (Zalsabex.Broker.Api.DailyPicksBox)obj ) );
  }
  /// <summary>
  /// The three counts come from the helper rather than from a Count read on the lists exposed
  /// below, and none of them has a setter.
  /// </summary>
  public static Value property_get_track_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDailyPicksBox.property_get_track_count( (Zalsabex.Broker.Api.DailyPicksBox)obj ) );
  }
  public static Value property_get_performer_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDailyPicksBox.property_get_performer_count( (Zalsabex.Broker.Api.DailyPicksBox)obj ) );
  }
  public static Value property_get_album_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKERDailyPicksBox.property_get_album_count( (Zalsabex.Broker.Api.DailyPicksBox)obj ) );
  }
  /// <summary>
  /// Tracks, Performers and Albums are returned as the stored list objects; the setters further
  /// down replace the whole list rather than editing its items.
  /// </summary>
  public static Value property_get_tracks( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).Tracks );
  }
  public static Value property_get_seed_performer( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).SeedPerformer );
  }
  public static Value property_get_seed_album( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).SeedAlbum );
  }
  public static Value property_get_reason( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).Reason );
  }
  public static Value property_get_performers( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).Performers );
  }
  public static Value property_get_onebox_type( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).OneBoxType );
  }
  public static Value property_get_object_id( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).ObjectId );
  }
  public static Value property_get_item_type( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).ItemType );
  }
  public static Value property_get_generated_for_date( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).GeneratedForDate );
  }
  /// <summary>
  /// display_albums and albums share the type DataList&lt;AlbumLite&gt; but are separate
  /// properties; each adapter writes only the one it names.
  /// </summary>
  public static Value property_get_display_albums( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).DisplayAlbums );
  }
  public static Value property_get_albums( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.DailyPicksBox)obj).Albums );
  }
  public static void property_set_tracks( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>) );
  }
  public static void property_set_seed_performer( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).SeedPerformer = (Zalsabex.Broker.Api.PerformerLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.PerformerLite) );
  }
  public static void property_set_seed_album( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).SeedAlbum = (Zalsabex.Broker.Api.AlbumLite)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.AlbumLite) );
  }
  public static void property_set_reason( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).Reason = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_performers( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>) );
  }
  public static void property_set_onebox_type( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).OneBoxType = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_object_id( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).ObjectId = (System.Sooid)bnd.CoerceValue( arg, typeof(System.Sooid) );
  }
  public static void property_set_item_type( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).ItemType = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  /// <summary>
  /// GeneratedForDate is a string, so the coerced value is stored as given, and no date parsing
  /// happens in this adapter.
  /// </summary>
  public static void property_set_generated_for_date( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).GeneratedForDate = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  public static void property_set_display_albums( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).DisplayAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>) );
  }
  public static void property_set_albums( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.DailyPicksBox)obj).Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>) );
  }
}

/// <summary>
/// Works-by-form boxes expose a helper-derived count with no setter, plus a works list and a form
/// string that can be read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_WorksByForm {
  public static Value property_get_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKEROneBox_WorksByForm.property_get_count( (Zalsabex.Broker.Api.OneBox_WorksByForm)obj ) );
  }
  public static Value property_get_works( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_WorksByForm)obj).Works );
  }
  public static Value property_get_form( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_WorksByForm)obj).Form );
  }
  /// <summary>
  /// The list is coerced to DataList&lt;WorkLite&gt;; a value that cannot be converted to that type
  /// throws before Works changes.
  /// </summary>
  public static void property_set_works( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_WorksByForm)obj).Works = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>) );
  }
  public static void property_set_form( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_WorksByForm)obj).Form = (string)bnd.CoerceValue( arg, typeof(string) );
  }
}

/// <summary>
/// Holds a start and end year as ints and an album list, with a get-only count from
/// brooexposure_BROKEROneBox_HeydayAlbums.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_HeydayAlbums {
  public static Value property_get_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKEROneBox_HeydayAlbums.property_get_count( (Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj ) );
  }
  public static Value property_get_start_year( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).StartYear );
  }
  public static Value property_get_end_year( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).EndYear );
  }
  public static Value property_get_albums( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).Albums );
  }
  /// <summary>
  /// The (int) cast unboxes the result of CoerceValue, so it must be a boxed int exactly: a boxed
  /// long or a null result throws rather than being narrowed. For example, a coerced boxed 1990 is
  /// stored as StartYear 1990. Nothing relates StartYear to EndYear, so a start after the end is
  /// stored as given.
  /// </summary>
  public static void property_set_start_year( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).StartYear = (int)bnd.CoerceValue( arg, typeof(int) );
  }
  public static void property_set_end_year( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).EndYear = (int)bnd.CoerceValue( arg, typeof(int) );
  }
  /// <summary>
  /// CoerceValue is asked for DataList&lt;AlbumWithExtras&gt;, not the DataList&lt;AlbumLite&gt;
  /// used by the date-range box and DailyPicksBox. Code that copies albums between them must allow
  /// for the different element types.
  /// </summary>
  public static void property_set_albums( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj).Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>) );
  }
}

/// <summary>
/// Has the same shape as the heyday adapter: two int years, an album list and a helper-derived
/// count. It differs in that its albums are AlbumLite and its count comes from
/// brooexposure_BROKEROneBox_MoreFromDateRange.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_MoreFromDateRange {
  public static Value property_get_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKEROneBox_MoreFromDateRange.property_get_count( (Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj ) );
  }
  public static Value property_get_start_year( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).StartYear );
  }
  public static Value property_get_end_year( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).EndYear );
  }
  public static Value property_get_albums( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).Albums );
  }
  public static void property_set_start_year( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).StartYear = (int)bnd.CoerceValue( arg, typeof(int) );
  }
  /// <summary>
  /// EndYear is set on its own, with the same exact-int unboxing rule as StartYear and no ordering
  /// check between the two.
  /// </summary>
  public static void property_set_end_year( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).EndYear = (int)bnd.CoerceValue( arg, typeof(int) );
  }
  public static void property_set_albums( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj).Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>) );
  }
}

/// <summary>
/// Performers-also-from boxes expose a helper count with no setter, plus a performer list, a
/// location string and a groups-only flag that can be read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_PerformerAlsoFrom {
  public static Value property_get_count( Binding bnd, object obj ) {
    return bnd.MakeDynamic( brooexposure_BROKEROneBox_PerformerAlsoFrom.property_get_count( (Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj ) );
  }
  public static Value property_get_performers( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).Performers );
  }
  public static Value property_get_location( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).Location );
  }
  public static Value property_get_is_groups_only( Binding bnd, object obj ) {
    return bnd.MakeDynamic( ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).IsGroupsOnly );
  }
  /// <summary>
  /// Elements are PerformerWithExtras here, whereas DailyPicksBox stores PerformerLite, so the
  /// coerced list type differs between the two adapters.
  /// </summary>
  public static void property_set_performers( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)bnd.CoerceValue( arg, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>) );
  }
  public static void property_set_location( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).Location = (string)bnd.CoerceValue( arg, typeof(string) );
  }
  /// <summary>
  /// The (bool) cast unboxes the coerced result, so CoerceValue must yield a boxed bool; a null
  /// result throws NullReferenceException instead of storing false.
  /// </summary>
  public static void property_set_is_groups_only( Binding bnd, object obj, Value arg ) {
    ((Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj).IsGroupsOnly = (bool)bnd.CoerceValue( arg, typeof(bool) );
  }
}
