/*
 * Adapts AlternateAlbumVersions and the list type that holds its entries. The container exposes
 * three DataList<AlternateAlbumVersion> members as read-write properties, plus a computed
 * by_quality value from a brooexposure helper. The list adapter gives the runtime a count, index
 * lookup, subscript access and change events over ListDataSource<AlternateAlbumVersion>.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using QuameRio;

public static class TypeAdapter_Zalsabex_Broker_Api_AlternateAlbumVersions {
    /// <summary>
    /// Computed by the helper from the cast object and read-only here; the other three getters
    /// return stored members that also have setters.
    /// </summary>
    public static Value property_get_by_quality(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlternateAlbumVersions.property_get_by_quality(((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj)));
    }
    public static Value property_get_streaming_versions(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).StreamingVersions);
    }
    public static Value property_get_library_other_versions(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).LibraryOtherVersions);
    }
    public static Value property_get_library_group_versions(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).LibraryGroupVersions);
    }
    /// <summary>
    /// Each setter coerces to DataList&lt;AlternateAlbumVersion&gt; and replaces the whole list; a
    /// coerced value of another type fails at the cast.
    /// </summary>
    public static void property_set_streaming_versions(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).StreamingVersions = (DataList<AlternateAlbumVersion>)_cx.CoerceValue(_newValue, typeof(DataList<AlternateAlbumVersion>));
    }
    public static void property_set_library_other_versions(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).LibraryOtherVersions = (DataList<AlternateAlbumVersion>)_cx.CoerceValue(_newValue, typeof(DataList<AlternateAlbumVersion>));
    }
    public static void property_set_library_group_versions(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersions)_obj).LibraryGroupVersions = (DataList<AlternateAlbumVersion>)_cx.CoerceValue(_newValue, typeof(DataList<AlternateAlbumVersion>));
    }
}
/// <summary>
/// A list adapter with the same shape as the Image one, specialised to AlternateAlbumVersion.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_AlternateAlbumVersion_l {
    public static Value property_get_count(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>)_obj).property_count);
    }
    /// <summary>
    /// Same result as constmethod_index_of below: both names resolve the instance method
    /// constmethod_index_of(AlternateAlbumVersion).
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() {
        return new System.Reflection.MethodBase[] { typeof(ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.AlternateAlbumVersion) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_index_of() {
        return new System.Reflection.MethodBase[] { typeof(ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.AlternateAlbumVersion) }, null) };
    }
    /// <summary>
    /// Coerces the index to int and passes it to subscript_get without a range check.
    /// </summary>
    public static Value subscript_get(Binding _cx, object _obj, Value _i0) {
        return _cx.MakeDynamic(((ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>)_obj).subscript_get((int)_cx.CoerceValue(_i0, typeof(int))));
    }
    /// <summary>
    /// Attaches Binding.Handler1 as a DataSourceChangedDelegate. unsubscribe needs the same
    /// Binding, because removal matches on delegate target and method.
    /// </summary>
    public static void subscribe(Binding _cx, object _obj) {
        ((ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>)_obj).Changed += (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Binding _cx, object _obj) {
        ((ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>)_obj).Changed -= (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
