/*
 * Publishes an ImageShare to the Zendazo runtime through one property getter, a set of method
 * descriptors and the hookup for its Changed event. Each method_* function invokes nothing itself.
 * It uses reflection to find the static method of the same name on brooexposure_BROKERImageShare,
 * whose first parameter is the ImageShare, and returns it in a one-element MethodBase array for
 * the runtime to call. Lookups match exact parameter type lists, so if a signature here and on the
 * helper differ, GetMethod returns null and the array holds a null entry. subscribe and
 * unsubscribe are meant to be called as a pair with the same Binding.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_ImageShare {
    /// <summary>
    /// The runtime name imageobj maps to the Image member.
    /// </summary>
    public static Value property_get_imageobj(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((ImageShare)_obj).Image);
    }
    /// <summary>
    /// Matches the helper overload that takes the ImageShare, four ints and an Action&lt;string,
    /// string&gt; callback. The binding flags include NonPublic, so the helper may be private or
    /// internal.
    /// </summary>
    public static System.Reflection.MethodBase[] method_share_via_platform() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_share_via_platform", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(int), typeof(int), typeof(int), typeof(int), typeof(global::System.Action<string, string>) }, null) };
    }
    /// <summary>
    /// save and share_to_imgur have the same shape: the ImageShare plus a two-string callback,
    /// without the four ints of share_via_platform.
    /// </summary>
    public static System.Reflection.MethodBase[] method_save() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(global::System.Action<string, string>) }, null) };
    }
    public static System.Reflection.MethodBase[] method_share_to_imgur() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_share_to_imgur", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(global::System.Action<string, string>) }, null) };
    }
    /// <summary>
    /// The longest signature here has fifteen parameter types. It starts with the ImageShare and an
    /// Album and ends with an Action&lt;string&gt; callback. A nullable int and a bool sit among
    /// the strings and lists, and every position must match the helper exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_generate_album_image() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_generate_album_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(global::Zalsabex.Broker.Api.Album), typeof(string), typeof(string), typeof(global::System.Nullable<int>), typeof(string), typeof(string), typeof(string), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Collections.Generic.IList<string>), typeof(bool), typeof(string), typeof(string), typeof(global::System.Action<string>) }, null) };
    }
    /// <summary>
    /// Same pattern with a TrackBase in place of the Album, thirteen parameter types in total.
    /// </summary>
    public static System.Reflection.MethodBase[] method_generate_track_image() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_generate_track_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(global::Zalsabex.Broker.Api.TrackBase), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Action<string>) }, null) };
    }
    /// <summary>
    /// Same pattern keyed on a PerformerBase, with lists of AlbumBase and PerformerBase plus four
    /// string lists, twelve parameter types in all.
    /// </summary>
    public static System.Reflection.MethodBase[] method_generate_artist_image() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERImageShare).GetMethod("method_generate_artist_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.ImageShare), typeof(global::Zalsabex.Broker.Api.PerformerBase), typeof(string), typeof(string), typeof(string), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Collections.Generic.IList<string>), typeof(global::System.Action<string>) }, null) };
    }
    /// <summary>
    /// Unlike the other descriptors, this one resolves a parameterless instance method named
    /// Destroy on ImageShare itself. The runtime calls it on the object instead of passing the
    /// object in.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        return new System.Reflection.MethodBase[] { typeof(ImageShare).GetMethod("Destroy", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null) };
    }
    /// <summary>
    /// Binds the Binding's Handler1(object) as an Action&lt;ImageShare&gt;; CreateDelegate accepts
    /// this because an ImageShare can be passed where object is expected.
    /// </summary>
    public static void subscribe(Binding _cx, object _obj) {
        ((ImageShare)_obj).Changed += (global::System.Action<ImageShare>)System.Delegate.CreateDelegate(typeof(global::System.Action<ImageShare>), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal works even though a new delegate is built, because delegates compare equal when
    /// target and method match. Passing a different Binding than subscribe received leaves the
    /// original handler attached.
    /// </summary>
    public static void unsubscribe(Binding _cx, object _obj) {
        ((ImageShare)_obj).Changed -= (global::System.Action<ImageShare>)System.Delegate.CreateDelegate(typeof(global::System.Action<ImageShare>), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
