/*
 * Exposes export-progress types to the Zendazo runtime: a list data source of ExportGroup items,
 * ExportPlaylist, ExportTrack and ExportGroup itself. The list adapter gives the runtime a count,
 * index lookup and indexed access, so it can walk the groups and read each one through the
 * ExportGroup adapter. Each type's Changed event is wired to the binding's Handler1, which lets
 * the runtime learn of updates. Unsubscribing only works with the Binding used to subscribe.
 */
using System;
using System.Reflection;
using Base;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zalsabex.Client;
using System;
/// <summary>
/// The adapter targets the closed type ListDataSource&lt;ExportGroup&gt;, so the casts below fail
/// for a data source of any other element type.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_ExportGroup_l {
    /// <summary>
    /// The count comes from the data source's property_count member, not from a Count property.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>)obj).property_count); }
    /// <summary>
    /// Both method_index_of and constmethod_index_of resolve the same member, constmethod_index_of
    /// taking one ExportGroup, so callers of either receive equivalent arrays.
    /// </summary>
    public static MethodBase[] method_index_of() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ExportGroup) }, null); return methods; }
    public static MethodBase[] constmethod_index_of() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ExportGroup) }, null); return methods; }
    /// <summary>
    /// The runtime index is coerced to int and unboxed, then passed to the data source's
    /// subscript_get. For example, the runtime value 2 yields the group at index 2, wrapped with
    /// MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value i) { return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>)obj).subscript_get((int)binding.CoerceValue(i, typeof(int)))); }
    /// <summary>
    /// This Changed event is typed System.DataSourceChangedDelegate rather than Action&lt;T&gt;.
    /// CreateDelegate throws ArgumentException at subscribe time if Handler1 cannot be bound to
    /// that delegate type.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>)obj).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((QuameRio.ListDataSource<Zalsabex.Client.Models.ExportGroup>)obj).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
/// <summary>
/// ExportPlaylist exposes only change notification here, with no property or method entries.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ExportPlaylist {
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportPlaylist)obj).Changed += (System.Action<Zalsabex.Client.Models.ExportPlaylist>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportPlaylist>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportPlaylist)obj).Changed -= (System.Action<Zalsabex.Client.Models.ExportPlaylist>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportPlaylist>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
public static class TypeAdapter_Zalsabex_Client_Models_ExportTrack {
    /// <summary>
    /// ExportTrack's Changed event is typed Action&lt;ExportItem&gt;, so the delegate is created
    /// for ExportItem rather than ExportTrack. unsubscribe must build the same delegate type for
    /// the removal to match.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportTrack)obj).Changed += (System.Action<Zalsabex.Client.Models.ExportItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportTrack)obj).Changed -= (System.Action<Zalsabex.Client.Models.ExportItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
/// <summary>
/// ExportGroup has ten getters, but Status is the only property the runtime can write.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ExportGroup {
    public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).TrackCount); }
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).Status); }
    public static Zendazo.Runtime.Value property_get_started(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).Started); }
    public static Zendazo.Runtime.Value property_get_playlist_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).PlaylistCount); }
    public static Zendazo.Runtime.Value property_get_location(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).Location); }
    public static Zendazo.Runtime.Value property_get_failed_track_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).FailedTrackCount); }
    public static Zendazo.Runtime.Value property_get_failed_playlist_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).FailedPlaylistCount); }
    public static Zendazo.Runtime.Value property_get_ended(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).Ended); }
    public static Zendazo.Runtime.Value property_get_completed_track_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).CompletedTrackCount); }
    public static Zendazo.Runtime.Value property_get_completed_playlist_count(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ExportGroup)obj).CompletedPlaylistCount); }
    /// <summary>
    /// The value is coerced to string and assigned. A null result passes through as null.
    /// </summary>
    public static void property_set_status(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.ExportGroup)obj).Status = (string)binding.CoerceValue(value, typeof(string)); }
    /// <summary>
    /// Pause resolves only to a parameterless instance overload.
    /// </summary>
    public static MethodBase[] method_pause() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.ExportGroup).GetMethod("Pause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    /// <summary>
    /// Each call adds another handler entry, so calling subscribe twice with one binding delivers
    /// each change twice until unsubscribe is called twice.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportGroup)obj).Changed += (System.Action<Zalsabex.Client.Models.ExportGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.ExportGroup)obj).Changed -= (System.Action<Zalsabex.Client.Models.ExportGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ExportGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
