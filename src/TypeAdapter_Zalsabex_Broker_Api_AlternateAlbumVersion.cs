/*
 * Exposes the properties of an AlternateAlbumVersion to the Zendazo runtime as static getter and
 * setter pairs, each taking a Binding and an untyped object. Every getter casts the object, reads
 * a value and wraps it with the Binding's MakeDynamic. Every setter first converts the incoming
 * Value with CoerceValue to the property's declared type and then assigns it. The three
 * per-service getters go through brooexposure_BROKERAlternateAlbumVersion helpers instead of
 * reading a member directly, and they have no setters.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using System.Collections.Generic;

public static class TypeAdapter_Zalsabex_Broker_Api_AlternateAlbumVersion {
    /// <summary>
    /// Read-only: the value comes from a static helper that receives the cast object, so there is
    /// no matching setter. An object that is not an AlternateAlbumVersion throws
    /// InvalidCastException before the helper runs.
    /// </summary>
    public static Value property_get_on_kkbox(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlternateAlbumVersion.property_get_on_kkbox(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj)));
    }
    public static Value property_get_on_qobuz(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlternateAlbumVersion.property_get_on_qobuz(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj)));
    }
    public static Value property_get_on_tidal(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlternateAlbumVersion.property_get_on_tidal(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj)));
    }
    /// <summary>
    /// Unlike the on_* getters, this getter and the remaining ones read the member straight off the
    /// object.
    /// </summary>
    public static Value property_get_version(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Version);
    }
    public static Value property_get_track_count(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).TrackCount);
    }
    public static Value property_get_formats(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Formats);
    }
    public static Value property_get_content_sources(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).ContentSources);
    }
    public static Value property_get_content_locations(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).ContentLocations);
    }
    public static Value property_get_album(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Album);
    }
    public static void property_set_version(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Version = (string)_cx.CoerceValue(_newValue, typeof(string));
    }
    /// <summary>
    /// CoerceValue returns object, so the (int) cast unboxes it; if coercion yields null, the cast
    /// throws rather than storing zero.
    /// </summary>
    public static void property_set_track_count(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).TrackCount = (int)_cx.CoerceValue(_newValue, typeof(int));
    }
    public static void property_set_formats(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Formats = (IList<string>)_cx.CoerceValue(_newValue, typeof(IList<string>));
    }
    public static void property_set_content_sources(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).ContentSources = (IList<MediaSource>)_cx.CoerceValue(_newValue, typeof(IList<MediaSource>));
    }
    public static void property_set_content_locations(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).ContentLocations = (IList<ContentLocation>)_cx.CoerceValue(_newValue, typeof(IList<ContentLocation>));
    }
    public static void property_set_album(Binding _cx, object _obj, Value _newValue) {
        ((global::Zalsabex.Broker.Api.AlternateAlbumVersion)_obj).Album = (AlbumLite)_cx.CoerceValue(_newValue, typeof(AlbumLite));
    }
}
