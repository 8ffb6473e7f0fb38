/*
 * Exposes an Export object to the Zendazo runtime through static functions that each take the
 * runtime Binding and the target as a plain object. Property getters cast the object, read one
 * member and wrap it with binding.MakeDynamic. The method_ functions return one-element arrays
 * holding the reflected instance method that matches an exact parameter list. subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the object's Changed event, and they
 * must be called with the same Binding instance for the detach to take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
public static class TypeAdapter_Zalsabex_Client_Models_Export { 
    /// <summary>
    /// The hard cast throws InvalidCastException when obj is not an Export. A null obj fails on the
    /// member access instead. The other getters below follow the same cast, read and wrap steps.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_active(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Export)obj).IsActive); }
    public static Zendazo.Runtime.Value property_get_groups_failed(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Export)obj).GroupsFailed); }
    public static Zendazo.Runtime.Value property_get_groups_completed(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Export)obj).GroupsCompleted); }
    public static Zendazo.Runtime.Value property_get_groups_active(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Export)obj).GroupsActive); }
    /// <summary>
    /// GetMethod searches both public and non-public instance members. Type.EmptyTypes restricts
    /// the match to a parameterless RetryAll. If no such method exists, GetMethod returns null and
    /// the array's single slot holds null.
    /// </summary>
    public static MethodBase[] method_retry_all() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("RetryAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    /// <summary>
    /// Only an overload taking exactly one ExportGroup matches. Overloads with other parameter
    /// lists are ignored.
    /// </summary>
    public static MethodBase[] method_retry() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("Retry", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ExportGroup) }, null); return methods; }
    public static MethodBase[] method_remove_all_failed() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("RemoveAllFailed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    public static MethodBase[] method_remove_all_completed() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("RemoveAllCompleted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    public static MethodBase[] method_remove_all() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("RemoveAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    public static MethodBase[] method_remove() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("Remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ExportGroup) }, null); return methods; }
    public static MethodBase[] method_pause_all() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("PauseAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    /// <summary>
    /// The parameter types must match in order: Work, FileSystemEntry, then bool. A reordered or
    /// differently typed signature makes the lookup return null.
    /// </summary>
    public static MethodBase[] method_export_work() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportWork", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Work), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    /// <summary>
    /// The first parameter must be declared exactly as IEnumerable&lt;TrackBase&gt;. A method
    /// declared with List&lt;TrackBase&gt; there would not be found.
    /// </summary>
    public static MethodBase[] method_export_tracks() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportTracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IEnumerable<Zalsabex.Broker.Api.TrackBase>), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_track() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportTrack", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TrackBase), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_playlists() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportPlaylists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IList<Zalsabex.Broker.Api.Playlist>), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_performer() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportPerformer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerBase), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_media() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportMedia", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IList<long>), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    /// <summary>
    /// Unlike the other export lookups, this signature starts with an int before the Album,
    /// FileSystemEntry and bool.
    /// </summary>
    public static MethodBase[] method_export_disc() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportDisc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int), typeof(Zalsabex.Broker.Api.Album), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_composers() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportComposers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IList<Zalsabex.Broker.Api.PerformerBase>), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    public static MethodBase[] method_export_album() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Export).GetMethod("ExportAlbum", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(Zalsabex.Broker.Api.FileSystemEntry), typeof(bool) }, null); return methods; }
    /// <summary>
    /// The delegate is bound to the binding instance as its target. Handler1 takes object, and it
    /// can serve as an Action&lt;Export&gt; because Export is a reference type and delegate
    /// parameters are contravariant.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.Export)obj).Changed += (System.Action<Zalsabex.Client.Models.Export>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Export>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    /// <summary>
    /// A freshly created delegate still removes the earlier one, because delegate equality compares
    /// target and method. If a different Binding is passed, nothing is removed and no error is
    /// raised.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.Export)obj).Changed -= (System.Action<Zalsabex.Client.Models.Export>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Export>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
