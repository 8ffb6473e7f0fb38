/*
 * Gives a binding layer typed access to view-model objects through static adapter classes, one per
 * model or list type, each handed its target as an untyped unboundViewModel. Getters cast that
 * object to the model type and pass the member's value through binding.MakeDynamic, while setters
 * ask binding.CoerceValue for the member's declared type and cast the result before assigning it.
 * Method entries return reflection handles found by name and exact parameter list, and list
 * lookups coerce the index to Int32 before reading the element. Adapters whose models raise
 * Changed point that event at the binding's Handler1 through subscribe and unsubscribe, which must
 * be paired on the same binding instance so the removal finds the handler that was added.
 */
using System;
using System.Reflection;
using Zendazo;
using Zendazo.Runtime;
using QuameRio;
namespace Zalsabex.Client {
/// <summary>
/// Adapter for AlbumizerDisc with nineteen read entries, twelve setters, four method handles and a
/// Changed hook. Tracks, SelectedTracks, SelectedTracksCount, HasDuplicateTracks, DidReorderTracks,
/// CanSortTracks and CanRenumberTracks get no setter in this class, so the binding can only read
/// them whatever the model itself allows.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumizerDisc{
  /// <summary>
  /// Every getter and setter in this class starts with the same cast. An object that is not an
  /// AlbumizerDisc throws InvalidCastException here, and a null object throws
  /// NullReferenceException at the member access.
  /// </summary>
  public static Value property_get_tracks(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).Tracks);
  }

  public static Value property_get_selected_tracks(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).SelectedTracks);
  }

  /// <summary>
  /// The binding name and the C# member differ here: selected_track_count reads
  /// SelectedTracksCount. Renaming either side means keeping this mapping in step.
  /// </summary>
  public static Value property_get_selected_track_count(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).SelectedTracksCount);
  }

  /// <summary>
  /// media_number and file_media_number are separate entries. MediaNumber is a plain Int32, while
  /// FileMediaNumber is set as Nullable&lt;Int32&gt; further down.
  /// </summary>
  public static Value property_get_media_number(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).MediaNumber);
  }

  public static Value property_get_length_seconds(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).LengthSeconds);
  }

  public static Value property_get_is_selected(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsSelected);
  }

  public static Value property_get_is_file_media_number_mixed(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsFileMediaNumberMixed);
  }

  public static Value property_get_is_directory_mixed(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsDirectoryMixed);
  }

  public static Value property_get_is_album_title_mixed(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsAlbumTitleMixed);
  }

  public static Value property_get_is_album_artist_mixed(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsAlbumArtistMixed);
  }

  /// <summary>
  /// has_duplicates reads HasDuplicateTracks. The name differs from the member, as with
  /// selected_track_count.
  /// </summary>
  public static Value property_get_has_duplicates(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).HasDuplicateTracks);
  }

  public static Value property_get_file_media_number(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).FileMediaNumber);
  }

  public static Value property_get_directory(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).Directory);
  }

  public static Value property_get_did_reorder_tracks(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).DidReorderTracks);
  }

  public static Value property_get_can_sort_tracks(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).CanSortTracks);
  }

  public static Value property_get_can_renumber_tracks(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).CanRenumberTracks);
  }

  /// <summary>
  /// all_tracks_selected is one of the disc members that has both a getter and a setter in this
  /// class.
  /// </summary>
  public static Value property_get_all_tracks_selected(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AllTracksSelected);
  }

  public static Value property_get_album_title(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AlbumTitle);
  }

  public static Value property_get_album_artist(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AlbumArtist);
  }

  /// <summary>
  /// CoerceValue is asked for Int32 and its object result is unboxed with (Int32). A boxed value of
  /// another type throws InvalidCastException, and a null result throws NullReferenceException. The
  /// other Int32 and Boolean setters below follow the same rule.
  /// </summary>
  public static void property_set_media_number(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).MediaNumber = (Int32)binding.CoerceValue(value, typeof(Int32));
  }

  public static void property_set_length_seconds(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).LengthSeconds = (Int32)binding.CoerceValue(value, typeof(Int32));
  }

  public static void property_set_is_selected(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsSelected = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  public static void property_set_is_file_media_number_mixed(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsFileMediaNumberMixed = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  public static void property_set_is_directory_mixed(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsDirectoryMixed = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  public static void property_set_is_album_title_mixed(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsAlbumTitleMixed = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  public static void property_set_is_album_artist_mixed(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).IsAlbumArtistMixed = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  /// <summary>
  /// Unlike the Int32 setters, the Nullable&lt;Int32&gt; cast accepts a null result, which leaves
  /// FileMediaNumber null instead of throwing. For example, a coerced 2 sets it to 2.
  /// </summary>
  public static void property_set_file_media_number(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).FileMediaNumber = (Nullable<Int32>)binding.CoerceValue(value, typeof(Nullable<Int32>));
  }

  /// <summary>
  /// A String cast is a reference conversion, so a null from CoerceValue is assigned unchanged. The
  /// AlbumTitle and AlbumArtist setters behave the same way.
  /// </summary>
  public static void property_set_directory(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).Directory = (String)binding.CoerceValue(value, typeof(String));
  }

  public static void property_set_all_tracks_selected(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AllTracksSelected = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  public static void property_set_album_title(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AlbumTitle = (String)binding.CoerceValue(value, typeof(String));
  }

  public static void property_set_album_artist(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).AlbumArtist = (String)binding.CoerceValue(value, typeof(String));
  }

  /// <summary>
  /// The empty Type[] matches only a parameterless SortTracks. Because the flags include NonPublic,
  /// a private instance method qualifies, but a static one does not. If nothing matches, GetMethod
  /// returns null and the array holds that null as its only element.
  /// </summary>
  public static MethodBase[] method_sort_tracks() {
    return new MethodBase[] { typeof (Zalsabex.Client.Models.AlbumizerDisc).GetMethod("SortTracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null) }; 
  }
  public static MethodBase[] method_select_toggle() {
    // SelectToggle is matched on the exact parameter order (AlbumizerTrack, Boolean). Changing
    // either type or swapping their order stops this lookup from finding the method.
    return new MethodBase[] { typeof (Zalsabex.Client.Models.AlbumizerDisc).GetMethod("SelectToggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.AlbumizerTrack), typeof(Boolean) }, null) }; 
  }
  public static MethodBase[] method_renumber_tracks() {
    // As with SortTracks, only a parameterless RenumberTracks instance method is matched.
    return new MethodBase[] { typeof (Zalsabex.Client.Models.AlbumizerDisc).GetMethod("RenumberTracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null) }; 
  }
  public static MethodBase[] method_move_track() {
    // MoveTrack is matched on two Int32 parameters. The code here does not fix which of them is
    // the source position and which is the target.
    return new MethodBase[] { typeof (Zalsabex.Client.Models.AlbumizerDisc).GetMethod("MoveTrack", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Int32), typeof(Int32) }, null) }; 
  }
  /// <summary>
  /// CreateDelegate binds Handler1 to this binding instance as the target. After this call, each
  /// Changed raise on the disc invokes binding.Handler1 with the disc as its object argument.
  /// Handler1 is looked up by name with a single object parameter, so changing its signature breaks
  /// every subscribe in this file.
  /// </summary>
  public static void subscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).Changed += (Action<Zalsabex.Client.Models.AlbumizerDisc>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumizerDisc>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// A new delegate is built here, yet -= still removes the one added by subscribe, because
  /// delegates compare equal when their target and method match. Two subscribe calls add two
  /// handlers, and each unsubscribe removes only one of them.
  /// </summary>
  public static void unsubscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.AlbumizerDisc)unboundViewModel).Changed -= (Action<Zalsabex.Client.Models.AlbumizerDisc>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumizerDisc>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for ListDataSource&lt;AlbumizerTrack&gt;. Instead of model properties, it reads the
/// list's own property_count and subscript_get members and looks up its constmethod_index_of.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_AlbumizerTrack_l{
  public static Value property_get_count(Binding binding, object unboundViewModel) {
    // count comes from the list's property_count member, not from a Count property.
    return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>)unboundViewModel).property_count);
  }

  /// <summary>
  /// Both method_index_of and constmethod_index_of return a handle to the same constmethod_index_of
  /// method. Either binding name therefore reaches one implementation, matched on a single
  /// AlbumizerTrack parameter.
  /// </summary>
  public static MethodBase[] method_index_of() {
    return new MethodBase[] { typeof (QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.AlbumizerTrack) }, null) }; 
  }
  public static MethodBase[] constmethod_index_of() {
    return new MethodBase[] { typeof (QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.AlbumizerTrack) }, null) }; 
  }
  public static Value subscript_get(Binding binding, object unboundViewModel, Value value) {
    // The index is coerced to Int32 first; for example, a coerced 2 becomes subscript_get(2). This
    // adapter does no range check, so values such as -1 or the count go straight to the list.
    return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>)unboundViewModel).subscript_get((Int32)binding.CoerceValue(value, typeof(Int32))));
  }
  /// <summary>
  /// The list's Changed event is typed DataSourceChangedDelegate rather than Action&lt;T&gt;. The
  /// same Handler1(object) on the binding is still its target, so list changes and model changes
  /// reach one handler.
  /// </summary>
  public static void subscribe(Binding binding, object unboundViewModel) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>)unboundViewModel).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removal relies on the same delegate equality as the disc adapter, so it must be called with
  /// the binding that subscribed.
  /// </summary>
  public static void unsubscribe(Binding binding, object unboundViewModel) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerTrack>)unboundViewModel).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for AlbumizerTrack with fourteen getters and four setters (track_number, media_number,
/// is_selected and disc). Title, Path, Info, FileTrackNumber, FileMediaNumber, Directory,
/// AlbumTitle and AlbumArtist are read-only through this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumizerTrack{
  /// <summary>
  /// The cast and null rules are the same as in the disc adapter. Any object other than an
  /// AlbumizerTrack throws at the cast.
  /// </summary>
  public static Value property_get_track_number(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).TrackNumber);
  }

  public static Value property_get_title(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Title);
  }

  public static Value property_get_path(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Path);
  }

  public static Value property_get_media_number(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).MediaNumber);
  }

  public static Value property_get_length_seconds(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).LengthSeconds);
  }

  public static Value property_get_is_selected(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).IsSelected);
  }

  public static Value property_get_is_duplicate(Binding binding, object unboundViewModel) {
    // is_duplicate reads IsDuplicateTrack. The binding name and the member name differ.
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).IsDuplicateTrack);
  }

  public static Value property_get_info(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Info);
  }

  public static Value property_get_file_track_number(Binding binding, object unboundViewModel) {
    // file_track_number and track_number are separate entries. Only TrackNumber can be written
    // through this adapter.
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).FileTrackNumber);
  }

  public static Value property_get_file_media_number(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).FileMediaNumber);
  }

  public static Value property_get_disc(Binding binding, object unboundViewModel) {
    // disc returns the track's AlbumizerDisc object. The binding can then read it through the disc
    // adapter above.
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Disc);
  }

  public static Value property_get_directory(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Directory);
  }

  public static Value property_get_album_title(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).AlbumTitle);
  }

  public static Value property_get_album_artist(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).AlbumArtist);
  }

  /// <summary>
  /// Int32 coercion with the same unboxing rules as the disc setters. A null result throws instead
  /// of clearing the value.
  /// </summary>
  public static void property_set_track_number(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).TrackNumber = (Int32)binding.CoerceValue(value, typeof(Int32));
  }

  public static void property_set_media_number(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).MediaNumber = (Int32)binding.CoerceValue(value, typeof(Int32));
  }

  public static void property_set_is_selected(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).IsSelected = (Boolean)binding.CoerceValue(value, typeof(Boolean));
  }

  /// <summary>
  /// The cast to AlbumizerDisc is a reference conversion. A null result is assigned as is, and any
  /// other non-disc object throws InvalidCastException.
  /// </summary>
  public static void property_set_disc(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Disc = (Zalsabex.Client.Models.AlbumizerDisc)binding.CoerceValue(value, typeof(Zalsabex.Client.Models.AlbumizerDisc));
  }

  /// <summary>
  /// The track's Changed event is hooked to Handler1 in the same way as the disc's, and passes the
  /// track as the handler's object argument.
  /// </summary>
  public static void subscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Changed += (Action<Zalsabex.Client.Models.AlbumizerTrack>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumizerTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removes one handler per call, matched by this binding and Handler1.
  /// </summary>
  public static void unsubscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.AlbumizerTrack)unboundViewModel).Changed -= (Action<Zalsabex.Client.Models.AlbumizerTrack>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumizerTrack>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Read-only adapter for ExtendedTrackInfo: it has no setters and no subscribe, so the binding gets
/// no change notice for these values from this class. Four getters pass the object to static
/// helpers on brooexposure_BROKERExtendedTrackInfo, and the rest read properties directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ExtendedTrackInfo{
  public static Value property_get_creation_time(Binding binding, object unboundViewModel) {
    // creation_time is not read from a member here; the helper receives the whole object and its
    // return value is what reaches MakeDynamic.
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERExtendedTrackInfo.property_get_creation_time(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel)));
  }

  public static Value property_get_modification_time(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERExtendedTrackInfo.property_get_modification_time(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel)));
  }

  public static Value property_get_navigable_path(Binding binding, object unboundViewModel) {
    // navigable_path also goes through the helper. user_visible_path, further down, reads
    // UserVisiblePath directly.
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERExtendedTrackInfo.property_get_navigable_path(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel)));
  }

  public static Value property_get_file_tags(Binding binding, object unboundViewModel) {
    // file_tags is the last of the four helper-routed getters. From volume_normalization_data on,
    // each getter reads a property directly.
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERExtendedTrackInfo.property_get_file_tags(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel)));
  }

  public static Value property_get_volume_normalization_data(Binding binding, object unboundViewModel) {
    // VolumeNormalizationData is returned as an object. Its members are served by the
    // VolumeNormalizationData adapter below.
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).VolumeNormalizationData);
  }

  public static Value property_get_view_on_service_url(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).ViewOnServiceUrl);
  }

  public static Value property_get_user_visible_path(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).UserVisiblePath);
  }

  public static Value property_get_track(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).Track);
  }

  public static Value property_get_sample_rate(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).SampleRate);
  }

  public static Value property_get_mqa_sample_rate(Binding binding, object unboundViewModel) {
    // mqa_sample_rate reads MQASampleRate, which is separate from SampleRate. The binding name
    // lowercases the acronym.
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).MQASampleRate);
  }

  public static Value property_get_loudness_range(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).LoudnessRange);
  }

  public static Value property_get_is_lossless(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).IsLossless);
  }

  public static Value property_get_is_corrupt(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).IsCorrupt);
  }

  public static Value property_get_import_date(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).ImportDate);
  }

  public static Value property_get_format(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).Format);
  }

  public static Value property_get_content_source(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).ContentSource);
  }

  public static Value property_get_channels(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).Channels);
  }

  public static Value property_get_bits_per_sample(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).BitsPerSample);
  }

  public static Value property_get_bitrate(Binding binding, object unboundViewModel) {
    // bitrate reads Bitrate directly. Like every entry in this class, it is a plain read with no
    // coercion.
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ExtendedTrackInfo)unboundViewModel).Bitrate);
  }
}

/// <summary>
/// Adapter for VolumeNormalizationData. The four dB values go through static helpers on
/// brooexposure_BROKERVolumeNormalizationData, and Source is read and written directly. There is no
/// subscribe, so a Source write through the binding is not announced by this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VolumeNormalizationData{
  public static Value property_get_album_peak_db(Binding binding, object unboundViewModel) {
    // The helper receives the whole object and returns the album peak value that is wrapped here.
    // The three other dB getters follow the same pattern.
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERVolumeNormalizationData.property_get_album_peak_db(((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel)));
  }

  public static Value property_get_album_gain_db(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERVolumeNormalizationData.property_get_album_gain_db(((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel)));
  }

  public static Value property_get_track_peak_db(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERVolumeNormalizationData.property_get_track_peak_db(((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel)));
  }

  public static Value property_get_track_gain_db(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERVolumeNormalizationData.property_get_track_gain_db(((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel)));
  }

  public static Value property_get_source(Binding binding, object unboundViewModel) {
    // Source is the only member of this class that is read directly.
    return binding.MakeDynamic(((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel).Source);
  }

  /// <summary>
  /// CoerceValue is asked for the VolumeNormalizationDataSource enum. The unbox succeeds only for a
  /// boxed value that C# allows to unbox to that enum, and a null result throws
  /// NullReferenceException.
  /// </summary>
  public static void property_set_source(Binding binding, object unboundViewModel, Value value) {
    ((Zalsabex.Broker.Api.VolumeNormalizationData)unboundViewModel).Source = (Zalsabex.Broker.Api.VolumeNormalizationDataSource)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.VolumeNormalizationDataSource));
  }
}

/// <summary>
/// The binding name all maps to ConnectedZalsabexBridges. This adapter has no change subscription of
/// its own, and updates to the list arrive through the ListDataSource adapter below.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ZalsabexBridges{
  public static Value property_get_all(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridges)unboundViewModel).ConnectedZalsabexBridges);
  }
}

/// <summary>
/// This is the same shape as the AlbumizerTrack list adapter, with ZalsabexBridge as the element
/// type. Lookups and Handler1 binding follow the same rules.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_ZalsabexBridge_l{
  /// <summary>
  /// count reads property_count on the bridge list, as the track list adapter does.
  /// </summary>
  public static Value property_get_count(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>)unboundViewModel).property_count);
  }

  public static MethodBase[] method_index_of() {
    return new MethodBase[] { typeof (QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ZalsabexBridge) }, null) }; 
  }
  /// <summary>
  /// This returns the same handle as method_index_of: constmethod_index_of matched on one
  /// ZalsabexBridge parameter.
  /// </summary>
  public static MethodBase[] constmethod_index_of() {
    return new MethodBase[] { typeof (QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ZalsabexBridge) }, null) }; 
  }
  public static Value subscript_get(Binding binding, object unboundViewModel, Value value) {
    // The coerced index goes to subscript_get without a range check in this adapter.
    return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>)unboundViewModel).subscript_get((Int32)binding.CoerceValue(value, typeof(Int32))));
  }
  public static void subscribe(Binding binding, object unboundViewModel) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>)unboundViewModel).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Must be called with the binding that subscribed, because delegate equality depends on that
  /// target.
  /// </summary>
  public static void unsubscribe(Binding binding, object unboundViewModel) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.ZalsabexBridge>)unboundViewModel).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Every ZalsabexBridge member is read-only to the binding. Refreshes rely on the Changed
/// subscription below.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ZalsabexBridge{
  /// <summary>
  /// Each getter casts to ZalsabexBridge first. Names lowercase the acronyms, so os_version reads
  /// OSVersion and ip_address reads IPAddress.
  /// </summary>
  public static Value property_get_updates(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).Updates);
  }

  public static Value property_get_unique_id(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).UniqueId);
  }

  public static Value property_get_os_version(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).OSVersion);
  }

  public static Value property_get_machine_name(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).MachineName);
  }

  public static Value property_get_machine_id(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).MachineId);
  }

  public static Value property_get_is_dev(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).IsDev);
  }

  public static Value property_get_ip_address(Binding binding, object unboundViewModel) {
    return binding.MakeDynamic(((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).IPAddress);
  }

  /// <summary>
  /// Handler1 takes object, yet it is bound to Action&lt;ZalsabexBridge&gt;. This works because a
  /// reference-type argument converts to object under delegate parameter contravariance. A
  /// value-type event argument would make CreateDelegate throw.
  /// </summary>
  public static void subscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).Changed += (Action<Zalsabex.Client.Models.ZalsabexBridge>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.ZalsabexBridge>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removes one Handler1 delegate bound to this binding. Unsubscribing with a different binding
  /// instance leaves the earlier handler attached.
  /// </summary>
  public static void unsubscribe(Binding binding, object unboundViewModel) {
    ((Zalsabex.Client.Models.ZalsabexBridge)unboundViewModel).Changed -= (Action<Zalsabex.Client.Models.ZalsabexBridge>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.ZalsabexBridge>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
}
