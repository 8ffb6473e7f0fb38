/*
 * Exposes members of several broker API types to the Zendazo runtime through static adapter
 * classes, one per adapted type: a playlist improver helper, a playlist improver, a playlist base,
 * a performer, a browser genre, a data list of albums and a genre. Each getter takes a Binding and
 * an untyped self, casts self to the adapted type, and reads a value either straight from the
 * object or through a static brooexposure_BROKER helper. It then hands the value to
 * binding.MakeDynamic to produce a runtime Value. Method entries do not call anything; they return
 * reflection handles for the runtime to invoke. The subscribe and unsubscribe pairs attach and
 * detach the binding's Handler1 on an object's Changed event, and they balance only when called
 * with the same binding and object.
 */
using System;
using Zendazo.Runtime;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using System.Reflection;

/// <summary>
/// Adapter for PlaylistImproverHelper. Six getters read properties directly, while has_improvements
/// goes through brooexposure_BROKERPlaylistImproverHelper. It is the only adapter here with a
/// mark-as-seen method entry.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistImproverHelper
{
  /// <summary>
  /// Passes the cast object to the static helper. If self is not a PlaylistImproverHelper, the cast
  /// throws InvalidCastException before the helper runs.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_has_improvements( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPlaylistImproverHelper.property_get_has_improvements( (Zalsabex.Broker.Api.PlaylistImproverHelper)(self) ) );
  }
  /// <summary>
  /// Direct property read. A wrong-typed self fails the cast, and a null self fails at the member
  /// access, so no Value is produced in either case.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_upgrade_quality( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).UpgradeQuality );
  }
  public static Zendazo.Runtime.Value property_get_remove_duplicates( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).RemoveDuplicates );
  }
  public static Zendazo.Runtime.Value property_get_notification_badge_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).NotificationBadgeCount );
  }
  public static Zendazo.Runtime.Value property_get_match_unavailable( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).MatchUnavailable );
  }
  public static Zendazo.Runtime.Value property_get_match_to_library( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).MatchToLibrary );
  }
  public static Zendazo.Runtime.Value property_get_is_loading( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).IsLoading );
  }
  /// <summary>
  /// Returns a one-element array rather than a single handle, matching the array shape of the other
  /// method entries. The element is the static method_mark_as_seen, which takes the helper object
  /// as its only argument because the target is static.
  /// </summary>
  public static MethodBase[] method_mark_as_seen()
  {
    MethodBase[] mis = new MethodBase[1];
    // GetMethod matches the parameter list exactly and returns null when nothing matches, so a
    // signature change leaves a null element here instead of throwing. Public and NonPublic
    // together let the lookup succeed whatever the helper method's access level.
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPlaylistImproverHelper ).GetMethod( "method_mark_as_seen", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PlaylistImproverHelper ) }, null );
    return mis;
  }
  /// <summary>
  /// Builds a delegate whose target is this binding instance and whose method is Handler1 taking
  /// object, then adds it to Changed. Each raise of Changed then calls Handler1 on the binding with
  /// the changed object. If the Handler1 lookup returns null, CreateDelegate throws before anything
  /// is added. Calling subscribe twice adds two handlers, so Handler1 then runs twice per raise.
  /// </summary>
  public static void subscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).Changed += (Action<Zalsabex.Broker.Api.PlaylistImproverHelper>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PlaylistImproverHelper>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
  /// <summary>
  /// Builds a fresh delegate instead of reusing the one from subscribe. Delegates with the same
  /// target and method compare equal, so with ordinary event accessors -= removes one earlier
  /// subscription for this binding. For example, two subscribes followed by one unsubscribe leave
  /// one handler attached. Passing a different Binding instance matches nothing and removes
  /// nothing.
  /// </summary>
  public static void unsubscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PlaylistImproverHelper)(self)).Changed -= (Action<Zalsabex.Broker.Api.PlaylistImproverHelper>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PlaylistImproverHelper>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
}

/// <summary>
/// Adapter for PlaylistImprover with three direct property getters and a Changed subscription pair.
/// It has no method entries.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistImprover
{
  /// <summary>
  /// Direct read of ImproverType. Like every getter here, it goes through a cast, so it only works
  /// on PlaylistImprover instances.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_improver_type( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImprover)(self)).ImproverType );
  }
  public static Zendazo.Runtime.Value property_get_improved_items( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImprover)(self)).ImprovedItems );
  }
  public static Zendazo.Runtime.Value property_get_improve_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistImprover)(self)).ImproveCount );
  }
  /// <summary>
  /// Same pattern as the helper adapter, typed for PlaylistImprover's Changed event. Each call
  /// should be matched by unsubscribe with the same binding, or the handler stays attached to the
  /// object.
  /// </summary>
  public static void subscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PlaylistImprover)(self)).Changed += (Action<Zalsabex.Broker.Api.PlaylistImprover>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PlaylistImprover>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
  /// <summary>
  /// Removes one matching Handler1 delegate for this binding from PlaylistImprover's Changed, by
  /// delegate equality on target and method.
  /// </summary>
  public static void unsubscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PlaylistImprover)(self)).Changed -= (Action<Zalsabex.Broker.Api.PlaylistImprover>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PlaylistImprover>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
}

/// <summary>
/// Adapter for PlaylistBase exposing Source, PlaylistId and Broker only. It has no subscribe or
/// unsubscribe, so this adapter gives the runtime no change notification for these values.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistBase
{
  public static Zendazo.Runtime.Value property_get_source( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistBase)(self)).Source );
  }
  public static Zendazo.Runtime.Value property_get_playlist_id( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistBase)(self)).PlaylistId );
  }
  public static Zendazo.Runtime.Value property_get_broker( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PlaylistBase)(self)).Broker );
  }
}

/// <summary>
/// Largest adapter. The getters from is_basically_composer_only through is_classical go through
/// brooexposure_BROKERPerformerLite helpers, and the getters from work_count onward read
/// PerformerLite properties directly. The method entries cover setting the banned and favorite
/// flags and reading play and favorite counts for a Profile.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerLite
{
  /// <summary>
  /// First of the helper-backed getters. Each helper receives the cast PerformerLite as its single
  /// argument, and the adapter only wraps the result.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_basically_composer_only( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_basically_composer_only( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_is_classical_composer_only( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_classical_composer_only( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_is_discovery_strip_hidden( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_discovery_strip_hidden( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_is_listen_later( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_listen_later( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  /// <summary>
  /// Read-only here. No adapter in this file exposes a property setter, so the banned flag changes
  /// only through the method_set_is_banned entry.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_banned( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_banned( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  /// <summary>
  /// Like is_banned, this read-only getter has its write side in the method_set_is_favorite entry
  /// rather than a setter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_favorite( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_favorite( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_initials( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_initials( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_smart_split_name( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_smart_split_name( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_filter_key( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_filter_key( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_native_name( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_native_name( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_name( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_name( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_image( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_image( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_imageobj( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_imageobj( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_photo( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_photo( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_avatar( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_avatar( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  /// <summary>
  /// tags comes from the helper, while performer_tags and composer_tags below are direct property
  /// reads, so the runtime sees three separate values.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_tags( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_tags( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_has_image( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_has_image( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_has_photo_false_negatives_ok( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_has_photo_false_negatives_ok( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_has_avatar_false_negatives_ok( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_has_avatar_false_negatives_ok( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_is_classical_performer( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_classical_performer( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_is_classical( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERPerformerLite.property_get_is_classical( (Zalsabex.Broker.Api.PerformerLite)(self) ) );
  }
  /// <summary>
  /// First of the direct reads. From here to birth_date, values come straight from PerformerLite
  /// properties with no helper in between.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_work_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).WorkCount );
  }
  public static Zendazo.Runtime.Value property_get_sort_key( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).SortKey );
  }
  /// <summary>
  /// The runtime name zalsabex_performer_id is mapped by hand to ZalsabexPerformerId. Renaming the
  /// property means editing this getter too.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_zalsabex_performer_id( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).ZalsabexPerformerId );
  }
  public static Zendazo.Runtime.Value property_get_performer_tags( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).PerformerTags );
  }
  public static Zendazo.Runtime.Value property_get_performer_popularity( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).PerformerPopularity );
  }
  /// <summary>
  /// Runtime names need not match the C# property one to one. main_album_count_including_hidden
  /// reads MainPerformerAlbumCountIncludingHidden, and main_album_count below reads
  /// MainPerformerAlbumCount.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_main_album_count_including_hidden( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).MainPerformerAlbumCountIncludingHidden );
  }
  public static Zendazo.Runtime.Value property_get_main_album_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).MainPerformerAlbumCount );
  }
  public static Zendazo.Runtime.Value property_get_last_first_sort_key( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).LastFirstSortKey );
  }
  public static Zendazo.Runtime.Value property_get_is_various_artists( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsVariousArtists );
  }
  public static Zendazo.Runtime.Value property_get_is_unknown_composer( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsUnknownComposer );
  }
  public static Zendazo.Runtime.Value property_get_is_production_interesting( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsProductionInteresting );
  }
  public static Zendazo.Runtime.Value property_get_is_performer_interesting( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsPerformerInteresting );
  }
  public static Zendazo.Runtime.Value property_get_is_name_only( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsNameOnly );
  }
  public static Zendazo.Runtime.Value property_get_is_identified( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsIdentified );
  }
  public static Zendazo.Runtime.Value property_get_is_export_supported( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsExportSupported );
  }
  public static Zendazo.Runtime.Value property_get_is_composer_interesting( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsComposerInteresting );
  }
  public static Zendazo.Runtime.Value property_get_is_composer_export_supported( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsComposerExportSupported );
  }
  public static Zendazo.Runtime.Value property_get_is_classical_composer( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).IsClassicalComposer );
  }
  public static Zendazo.Runtime.Value property_get_death_place( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).DeathPlace );
  }
  public static Zendazo.Runtime.Value property_get_death_date( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).DeathDate );
  }
  public static Zendazo.Runtime.Value property_get_composer_tags( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).ComposerTags );
  }
  public static Zendazo.Runtime.Value property_get_composer_popularity( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).ComposerPopularity );
  }
  public static Zendazo.Runtime.Value property_get_classicalness( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).Classicalness );
  }
  public static Zendazo.Runtime.Value property_get_birth_place( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).BirthPlace );
  }
  public static Zendazo.Runtime.Value property_get_birth_date( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.PerformerLite)(self)).BirthDate );
  }
  /// <summary>
  /// Resolves the static method_set_is_banned, which takes the performer, the new bool value and an
  /// Action of string. All three parameter types must match exactly, or the array holds null.
  /// </summary>
  public static MethodBase[] method_set_is_banned()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "method_set_is_banned", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( System.Boolean ), typeof( System.Action<System.String> ) }, null );
    return mis;
  }
  /// <summary>
  /// Same lookup shape as method_set_is_banned, for method_set_is_favorite with the same three
  /// parameter types.
  /// </summary>
  public static MethodBase[] method_set_is_favorite()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "method_set_is_favorite", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( System.Boolean ), typeof( System.Action<System.String> ) }, null );
    return mis;
  }
  /// <summary>
  /// Looks up the name constmethod_get_play_count, not method_get_play_count. This entry and
  /// constmethod_get_play_count below therefore return the same method, which takes the performer
  /// and a Profile.
  /// </summary>
  public static MethodBase[] method_get_play_count()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "constmethod_get_play_count", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( global::Zalsabex.Broker.Api.Profile ) }, null );
    return mis;
  }
  /// <summary>
  /// Identical lookup to method_get_play_count, so both runtime names resolve to one static method.
  /// </summary>
  public static MethodBase[] constmethod_get_play_count()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "constmethod_get_play_count", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( global::Zalsabex.Broker.Api.Profile ) }, null );
    return mis;
  }
  /// <summary>
  /// Like method_get_play_count, this entry resolves the constmethod_ name, so it returns the same
  /// method as constmethod_get_favorite_count.
  /// </summary>
  public static MethodBase[] method_get_favorite_count()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "constmethod_get_favorite_count", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( global::Zalsabex.Broker.Api.Profile ) }, null );
    return mis;
  }
  /// <summary>
  /// Same lookup as method_get_favorite_count. The parameter list is the performer followed by a
  /// Profile.
  /// </summary>
  public static MethodBase[] constmethod_get_favorite_count()
  {
    MethodBase[] mis = new MethodBase[1];
    mis[0] = typeof( global::Zalsabex.Client.Models.brooexposure_BROKERPerformerLite ).GetMethod( "constmethod_get_favorite_count", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof( global::Zalsabex.Broker.Api.PerformerLite ), typeof( global::Zalsabex.Broker.Api.Profile ) }, null );
    return mis;
  }
  /// <summary>
  /// Attaches the binding's Handler1 to PerformerLite's Changed event. Any of the getters above may
  /// then be read again when Handler1 runs, depending on what the binding does.
  /// </summary>
  public static void subscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PerformerLite)(self)).Changed += (Action<Zalsabex.Broker.Api.PerformerLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PerformerLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
  /// <summary>
  /// Detaches by equality with a newly built delegate. The same binding instance must be passed, or
  /// no handler matches.
  /// </summary>
  public static void unsubscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.PerformerLite)(self)).Changed -= (Action<Zalsabex.Broker.Api.PerformerLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.PerformerLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
}

/// <summary>
/// Adapter for BrowserGenre. image and imageobj come from brooexposure_BROKERBrowserGenre helpers,
/// while the sample lists and counts are direct reads. There is no Changed subscription in this
/// adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BrowserGenre
{
  public static Zendazo.Runtime.Value property_get_imageobj( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERBrowserGenre.property_get_imageobj( (Zalsabex.Broker.Api.BrowserGenre)(self) ) );
  }
  public static Zendazo.Runtime.Value property_get_image( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( brooexposure_BROKERBrowserGenre.property_get_image( (Zalsabex.Broker.Api.BrowserGenre)(self) ) );
  }
  /// <summary>
  /// SamplePerformers goes to MakeDynamic as returned. Its element handling, if any, happens in the
  /// runtime, not here.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_sample_performers( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.BrowserGenre)(self)).SamplePerformers );
  }
  public static Zendazo.Runtime.Value property_get_sample_albums( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.BrowserGenre)(self)).SampleAlbums );
  }
  public static Zendazo.Runtime.Value property_get_main_performer_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.BrowserGenre)(self)).MainPerformerCount );
  }
  public static Zendazo.Runtime.Value property_get_album_count( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.BrowserGenre)(self)).AlbumCount );
  }
}

/// <summary>
/// Adapter for the DataList closed over AlbumLite. It covers only that instantiation and only the
/// IsLoading property.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DataList_bt_1l_Zalsabex_Broker_Api_AlbumLite_l
{
  public static Zendazo.Runtime.Value property_get_is_loading( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)(self)).IsLoading );
  }
}

/// <summary>
/// Adapter for GenreLite with six direct property getters and a Changed subscription pair. It has
/// no method entries.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_GenreLite
{
  public static Zendazo.Runtime.Value property_get_tags( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).Tags );
  }
  /// <summary>
  /// Parent is read straight from the object and wrapped. A null Parent is passed to MakeDynamic
  /// unchanged, since no check is made here.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_parent( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).Parent );
  }
  public static Zendazo.Runtime.Value property_get_name( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).Name );
  }
  public static Zendazo.Runtime.Value property_get_level( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).Level );
  }
  public static Zendazo.Runtime.Value property_get_is_default_genre( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).IsDefaultGenre );
  }
  public static Zendazo.Runtime.Value property_get_is_available( Zendazo.Runtime.Binding binding, object self )
  {
    return binding.MakeDynamic( ((Zalsabex.Broker.Api.GenreLite)(self)).IsAvailable );
  }
  /// <summary>
  /// Attaches the binding's Handler1 to GenreLite's Changed event. As with the other adapters, each
  /// call adds one more handler.
  /// </summary>
  public static void subscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.GenreLite)(self)).Changed += (Action<Zalsabex.Broker.Api.GenreLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.GenreLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
  /// <summary>
  /// Last unsubscribe in the file. It removes a single matching handler per call, so it must be
  /// called as many times as subscribe was for the same binding to detach fully.
  /// </summary>
  public static void unsubscribe( Zendazo.Runtime.Binding binding, object self )
  {
    ((Zalsabex.Broker.Api.GenreLite)(self)).Changed -= (Action<Zalsabex.Broker.Api.GenreLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.GenreLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod( "Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(System.Object) }, null ) );
  }
}
