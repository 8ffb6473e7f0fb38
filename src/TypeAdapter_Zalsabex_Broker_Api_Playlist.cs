/*
 * Gives the Zendazo runtime a fixed set of static entry points for one playlist type. Property
 * readers cast the target, read or compute a value, and wrap it with Binding.MakeDynamic. Method
 * finders return reflection handles to static helpers on brooexposure_BROKERPlaylist, so invoking
 * a helper and passing the playlist as its first argument is left to the caller. A
 * subscribe/unsubscribe pair attaches and detaches the Binding's Handler1 on the playlist's
 * Changed event. The class keeps no fields, so every lookup and delegate is rebuilt on each call,
 * and the two event methods must be paired with the same Binding instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;

/// <summary>
/// Static adapter table that lets the interface engine read a Zalsabex.Broker.Api.Playlist and call
/// actions on it. Every member takes the target as object and casts it to Playlist, so passing any
/// other type throws InvalidCastException rather than returning an empty value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Playlist
{
    /// <summary>
    /// Unlike the direct property reads further down, this getter and the next four compute their
    /// value through a static helper on brooexposure_BROKERPlaylist that receives the cast
    /// playlist. The helper's result is then wrapped by MakeDynamic exactly like a plain property
    /// value.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_playlist_folder(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPlaylist.property_get_playlist_folder(((Zalsabex.Broker.Api.Playlist)(target)))); }
    public static Zendazo.Runtime.Value property_get_streaming_service_name(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPlaylist.property_get_streaming_service_name(((Zalsabex.Broker.Api.Playlist)(target)))); }
    public static Zendazo.Runtime.Value property_get_modification_time(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPlaylist.property_get_modification_time(((Zalsabex.Broker.Api.Playlist)(target)))); }
    public static Zendazo.Runtime.Value property_get_has_custom_cover(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPlaylist.property_get_has_custom_cover(((Zalsabex.Broker.Api.Playlist)(target)))); }
    public static Zendazo.Runtime.Value property_get_cover_image(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPlaylist.property_get_cover_image(((Zalsabex.Broker.Api.Playlist)(target)))); }
    /// <summary>
    /// From here through property_get_album_criteria, each getter reads one member of the playlist
    /// directly. The exposed name is the snake_case form of that member's name, with a single
    /// exception two lines below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Type); }
    public static Zendazo.Runtime.Value property_get_track_criteria(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).TrackCriteria); }
    public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Tags); }
    /// <summary>
    /// The exposed name drops the V2 suffix, so script code sees supports_virtual_items_query while
    /// the value comes from SupportsVirtualItemsQueryV2. Renaming either side means updating this
    /// mapping by hand.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_supports_virtual_items_query(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).SupportsVirtualItemsQueryV2); }
    public static Zendazo.Runtime.Value property_get_sample_artist_names(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).SampleArtistNames); }
    public static Zendazo.Runtime.Value property_get_profile(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Profile); }
    public static Zendazo.Runtime.Value property_get_playlist_folder_id(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).PlaylistFolderId); }
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Name); }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).LengthSeconds); }
    public static Zendazo.Runtime.Value property_get_item_count(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).ItemCount); }
    public static Zendazo.Runtime.Value property_get_is_read_only(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).IsReadOnly); }
    public static Zendazo.Runtime.Value property_get_is_playable(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).IsPlayable); }
    public static Zendazo.Runtime.Value property_get_is_improver_active(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).IsImproverActive); }
    public static Zendazo.Runtime.Value property_get_is_export_supported(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).IsExportSupported); }
    public static Zendazo.Runtime.Value property_get_is_deletable(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).IsDeletable); }
    public static Zendazo.Runtime.Value property_get_improver_helper(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).ImproverHelper); }
    public static Zendazo.Runtime.Value property_get_images(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Images); }
    public static Zendazo.Runtime.Value property_get_has_unplayable_items(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).HasUnplayableItems); }
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Genres); }
    public static Zendazo.Runtime.Value property_get_external_link(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).ExternalLink); }
    public static Zendazo.Runtime.Value property_get_description(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).Description); }
    public static Zendazo.Runtime.Value property_get_curated_by(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).CuratedBy); }
    public static Zendazo.Runtime.Value property_get_contains_library_items(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).ContainsLibraryItems); }
    public static Zendazo.Runtime.Value property_get_album_criteria(Zendazo.Runtime.Binding binding, object target) { return binding.MakeDynamic(((Zalsabex.Broker.Api.Playlist)(target)).AlbumCriteria); }
    /// <summary>
    /// Each method_ finder builds a one-element array holding the helper found by name and exact
    /// parameter types, searching both public and non-public static members. If nothing matches,
    /// GetMethod returns null, so the array holds a single null entry rather than being empty. The
    /// reflection lookup runs again on every call. Here the signature is just (Playlist), the
    /// target itself.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_album_focus() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_get_album_focus", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist)}, null), }; }
    public static System.Reflection.MethodBase[] method_get_track_focus() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_get_track_focus", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist)}, null), }; }
    /// <summary>
    /// The type list (Playlist, Playlist, IEnumerable&lt;PlaylistItem&gt;) must match the helper's
    /// declared parameters in order and exactly. A helper declared with IList or a different
    /// element type would not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_items_to() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_move_items_to", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PlaylistItem>)}, null), }; }
    /// <summary>
    /// Parameters are matched by type only: (Playlist, PlaylistItemBrowser, int, int,
    /// Action&lt;string&gt;). Swapping the meaning of the two int parameters inside the helper
    /// would still match here, so the caller's argument order is the only guard.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_item() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_move_item", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Client.Models.PlaylistItemBrowser), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String>)}, null), }; }
    /// <summary>
    /// This finder expects IList&lt;PlaylistItem&gt;, unlike the IEnumerable taken by
    /// method_move_items_to. GetMethod does not treat one collection interface as a match for the
    /// other.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_items() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_remove_items", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PlaylistItem>)}, null), }; }
    public static System.Reflection.MethodBase[] method_get_virtual_item_browser() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_get_virtual_item_browser", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist)}, null), }; }
    public static System.Reflection.MethodBase[] method_get_item_browser() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_get_item_browser", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist)}, null), }; }
    /// <summary>
    /// The int comes before the Album in this signature. Reordering the helper's parameters without
    /// changing this array makes the lookup return null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_disc() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_disc", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Int32), typeof(Zalsabex.Broker.Api.Album)}, null), }; }
    /// <summary>
    /// Here a Profile sits between the target and the list. Every other list-taking add_ finder
    /// goes straight from the playlist to its list, so callers of this handle must supply one extra
    /// argument.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_playlists() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_playlists", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.Profile), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Playlist>), typeof(System.Boolean), typeof(System.Action<System.String>)}, null), }; }
    public static System.Reflection.MethodBase[] method_add_performances() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_performances", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformanceBase>), typeof(System.Boolean), typeof(System.Action<System.String>)}, null), }; }
    /// <summary>
    /// method_add_composers and method_add_performers search for the same parameter list (Playlist,
    /// IList&lt;PerformerBase&gt;, bool, Action&lt;string&gt;). Only the helper name tells them
    /// apart.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_composers() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_composers", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>), typeof(System.Boolean), typeof(System.Action<System.String>)}, null), }; }
    public static System.Reflection.MethodBase[] method_add_performers() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_performers", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>), typeof(System.Boolean), typeof(System.Action<System.String>)}, null), }; }
    /// <summary>
    /// Items for this helper arrive as an IList&lt;long&gt; rather than as API objects, followed by
    /// the same bool and Action&lt;string&gt; pair as the other list-taking add_ finders.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_media() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_add_media", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<System.Int64>), typeof(System.Boolean), typeof(System.Action<System.String>)}, null), }; }
    /// <summary>
    /// Action&lt;string&gt; ends this signature, as it does for method_move_item and every
    /// list-taking add_ finder; method_add_disc is the one mutating finder without it.
    /// </summary>
    public static System.Reflection.MethodBase[] method_delete() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("method_delete", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Action<System.String>)}, null), }; }
    /// <summary>
    /// This finder looks up constmethod_is_in_hierarchy with the same (Playlist, PlaylistFolder)
    /// signature as the next finder. Both exposed names therefore resolve to one helper.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_in_hierarchy() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("constmethod_is_in_hierarchy", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.PlaylistFolder)}, null), }; }
    public static System.Reflection.MethodBase[] constmethod_is_in_hierarchy() { return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.brooexposure_BROKERPlaylist).GetMethod("constmethod_is_in_hierarchy", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.PlaylistFolder)}, null), }; }
    /// <summary>
    /// Builds an Action&lt;Playlist&gt; bound to this Binding instance's Handler1(object) and adds
    /// it to Changed. CreateDelegate accepts the object parameter because a delegate may bind a
    /// method whose reference-type parameter is less specific. If Handler1 is not found, GetMethod
    /// yields null and CreateDelegate throws before anything is added. Calling this twice adds two
    /// handlers.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding __binding, object target) {
        ((Zalsabex.Broker.Api.Playlist)(target)).Changed += (System.Action<Zalsabex.Broker.Api.Playlist>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Playlist>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new System.Type[]{ typeof(object), }, null));
    }
    /// <summary>
    /// Removal works because a delegate built freshly from the same Binding instance and Handler1
    /// compares equal to the one added, so -= finds and removes it. Passing a different Binding
    /// leaves the original handler attached. After two subscribe calls, each call here removes only
    /// one handler.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding __binding, object target) {
        ((Zalsabex.Broker.Api.Playlist)(target)).Changed -= (System.Action<Zalsabex.Broker.Api.Playlist>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Playlist>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new System.Type[]{ typeof(object), }, null));
    }
}
