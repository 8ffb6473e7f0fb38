/*
 * Exposes members of the Zalsabex broker types, the QuameRio image types, System.Sooid,
 * System.IDataSource and Zalsabex.NullDateTime to the Zendazo.Runtime binding layer, with one
 * static adapter class per target type. Each property getter takes a Binding and an untyped
 * target, casts the target to its concrete type, and reads the value either straight from the
 * object or through a static helper on a companion brooexposure_ class. It then wraps the result
 * with Binding.MakeDynamic into a Value. Setters pass the incoming Value through
 * Binding.CoerceValue to the property's declared type, then cast and assign it. Method entries
 * invoke nothing: each returns a one-element MethodBase array found by reflection on the companion
 * class, and the call is left to whoever consumes the array.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
/// <summary>
/// Adapter for AlbumBase. Source, Broker and AlbumId are read directly from the object, while the
/// analytics id and every method come from brooexposure_BROKERAlbumBase. There are no setters, so
/// the binding layer can only read these properties.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumBase
{
    /// <summary>
    /// Every getter needs __target to be an AlbumBase or a subclass of it. Any other object makes
    /// the cast throw InvalidCastException before MakeDynamic runs. Here the helper computes the
    /// value from the cast album alone.
    /// </summary>
    public static Value property_get_analytics_album_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase.property_get_analytics_album_id(((Zalsabex.Broker.Api.AlbumBase)__target)));
    }
    public static Value property_get_source(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.AlbumBase)__target).Source);
    }
    public static Value property_get_broker(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.AlbumBase)__target).Broker);
    }
    public static Value property_get_album_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.AlbumBase)__target).AlbumId);
    }
    /// <summary>
    /// Looks up the static helper method_edit_set_main_image, public or non-public, by exact
    /// parameter list (AlbumBase, Image, Action&lt;string&gt;). If the helper's name or signature
    /// stops matching, GetMethod returns null and the array's single element is null; no exception
    /// is thrown here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_edit_set_main_image()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_edit_set_main_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(Zalsabex.Broker.Api.Image), typeof(System.Action<string>) }, null) };
    }
    /// <summary>
    /// The bool sits between the Image and the callback in the helper's signature, so the type
    /// array must list it in exactly that position or the lookup finds nothing.
    /// </summary>
    public static System.Reflection.MethodBase[] method_edit_remove_image()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_edit_remove_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(Zalsabex.Broker.Api.Image), typeof(bool), typeof(System.Action<string>) }, null) };
    }
    /// <summary>
    /// The image is passed as raw bytes, and the callback is Action&lt;string, Image&gt; rather
    /// than Action&lt;string&gt;. The exact generic instantiation must appear in the type array for
    /// GetMethod to match.
    /// </summary>
    public static System.Reflection.MethodBase[] method_edit_add_image()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_edit_add_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(byte[]), typeof(System.Action<string, Zalsabex.Broker.Api.Image>) }, null) };
    }
    /// <summary>
    /// The callback type is Action&lt;string, List&lt;Image&gt;&gt;. A helper declared with any
    /// other collection type in that position would not match this lookup.
    /// </summary>
    public static System.Reflection.MethodBase[] method_edit_get_images()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_edit_get_images", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(System.Action<string, System.Collections.Generic.List<Zalsabex.Broker.Api.Image>>) }, null) };
    }
    /// <summary>
    /// Uses the same lookup pattern: the album, one string argument, and a single-string callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_version()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_set_version", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(string), typeof(System.Action<string>) }, null) };
    }
    /// <summary>
    /// The performer adapter resolves a method with the same name, but on
    /// brooexposure_BROKERPerformerBase with a PerformerBase first parameter. The two lookups are
    /// independent of each other.
    /// </summary>
    public static System.Reflection.MethodBase[] method_generate_bookmark_id()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERAlbumBase).GetMethod("method_generate_bookmark_id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(System.Action<string>) }, null) };
    }

}
/// <summary>
/// Adapter for TrackBase. All three properties are read directly from the object, and only the
/// lyrics method goes through brooexposure_BROKERTrackBase.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TrackBase
{
    public static Value property_get_track_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.TrackBase)__target).TrackId);
    }
    public static Value property_get_source(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.TrackBase)__target).Source);
    }
    public static Value property_get_broker(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.TrackBase)__target).Broker);
    }
    /// <summary>
    /// Unlike the album callbacks, this callback receives a single Lyrics object, so the type array
    /// names Action&lt;Lyrics&gt;.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_lyrics()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERTrackBase).GetMethod("method_get_lyrics", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TrackBase), typeof(System.Action<Zalsabex.Broker.Api.Lyrics>) }, null) };
    }

}
/// <summary>
/// Adapter for PerformerBase. It is shaped like the album adapter: the analytics id comes from a
/// helper, the ids, Source and Broker are read directly, and there are no setters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerBase
{
    /// <summary>
    /// The helper brooexposure_BROKERPerformerBase receives the cast performer and computes the
    /// value. The object has no property that is read here.
    /// </summary>
    public static Value property_get_analytics_performer_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERPerformerBase.property_get_analytics_performer_id(((Zalsabex.Broker.Api.PerformerBase)__target)));
    }
    public static Value property_get_source(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.PerformerBase)__target).Source);
    }
    public static Value property_get_performer_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.PerformerBase)__target).PerformerId);
    }
    public static Value property_get_broker(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.PerformerBase)__target).Broker);
    }
    public static System.Reflection.MethodBase[] method_generate_bookmark_id()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERPerformerBase).GetMethod("method_generate_bookmark_id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerBase), typeof(System.Action<string>) }, null) };
    }

}
/// <summary>
/// Adapter for Image. Every property goes through a static helper on brooexposure_BROKERImage
/// instead of being read from the object, including plain-looking ones such as width and height.
/// Changes to how any of these values is derived therefore belong in that helper.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Image
{
    /// <summary>
    /// The helper's return value is wrapped as is. MakeDynamic decides how the binding layer sees
    /// it.
    /// </summary>
    public static Value property_get_features(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_features(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_format(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_format(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_is_generic(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_is_generic(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_supports_aspect_ratio(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_supports_aspect_ratio(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_default_aspect(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_default_aspect(((Zalsabex.Broker.Api.Image)__target)));
    }
    /// <summary>
    /// Each getter passes only the cast Image to its helper. No extra arguments come from the
    /// binding.
    /// </summary>
    public static Value property_get_image_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_image_id(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_aspect_ratio(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_aspect_ratio(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_height(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_height(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_width(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_width(((Zalsabex.Broker.Api.Image)__target)));
    }
    public static Value property_get_image(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERImage.property_get_image(((Zalsabex.Broker.Api.Image)__target)));
    }
    /// <summary>
    /// This signature differs from method_get_spec only by the string right after the Image. The
    /// three floats follow in the same order in both, and each name is resolved separately.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_spec_aspect()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERImage).GetMethod("method_get_spec_aspect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Image), typeof(string), typeof(float), typeof(float), typeof(float) }, null) };
    }
    /// <summary>
    /// Resolves the helper taking an Image and three floats. If the helper's float parameters were
    /// changed to double, this lookup would return a null element.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_spec()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERImage).GetMethod("method_get_spec", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Image), typeof(float), typeof(float), typeof(float) }, null) };
    }

}
/// <summary>
/// Adapter for the broker ImageFeatures type, with a single read-only Faces property read directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ImageFeatures
{
    public static Value property_get_faces(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.ImageFeatures)__target).Faces);
    }

}
/// <summary>
/// Adapter for QuameRio.ImageSpec, the only image type in this set whose properties the binding
/// layer can both read and write.
/// </summary>
public static class TypeAdapter_QuameRio_ImageSpec
{
    public static Value property_get_original_width(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((QuameRio.ImageSpec)__target).OriginalWidth);
    }
    public static Value property_get_original_features(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((QuameRio.ImageSpec)__target).OriginalFeatures);
    }
    /// <summary>
    /// CoerceValue is asked for Nullable&lt;int&gt;, so a null from the binding side unboxes to a
    /// null width. A boxed int such as 640 becomes 640. Any other boxed type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public static void property_set_original_width(Binding __binding, object __target, Value __value)
    {
        ((QuameRio.ImageSpec)__target).OriginalWidth = (System.Nullable<int>)__binding.CoerceValue(__value, typeof(System.Nullable<int>));
    }
    /// <summary>
    /// The coercion target is QuameRio.ImageFeatures, not Zalsabex.Broker.Api.ImageFeatures. An
    /// object of the broker type would fail this cast.
    /// </summary>
    public static void property_set_original_features(Binding __binding, object __target, Value __value)
    {
        ((QuameRio.ImageSpec)__target).OriginalFeatures = (QuameRio.ImageFeatures)__binding.CoerceValue(__value, typeof(QuameRio.ImageFeatures));
    }

}
/// <summary>
/// Adapter for QuameRio.ImageFeatures. Faces can be read and replaced.
/// </summary>
public static class TypeAdapter_QuameRio_ImageFeatures
{
    public static Value property_get_faces(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((QuameRio.ImageFeatures)__target).Faces);
    }
    /// <summary>
    /// The whole face list is replaced by the coerced value. Nothing here changes an existing list
    /// in place.
    /// </summary>
    public static void property_set_faces(Binding __binding, object __target, Value __value)
    {
        ((QuameRio.ImageFeatures)__target).Faces = (System.Collections.Generic.IList<QuameRio.Rectangle>)__binding.CoerceValue(__value, typeof(System.Collections.Generic.IList<QuameRio.Rectangle>));
    }

}
/// <summary>
/// Adapter for System.Sooid, which exposes only methods, all found on
/// Zalsabex.Client.brooexposure_Sooid.
/// </summary>
public static class TypeAdapter_System_Sooid
{
    /// <summary>
    /// method_to_string and constmethod_to_string both resolve the helper constmethod_to_string,
    /// which takes a single Sooid. The two binding names therefore reach identical code.
    /// </summary>
    public static System.Reflection.MethodBase[] method_to_string()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_Sooid).GetMethod("constmethod_to_string", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(System.Sooid) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_to_string()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_Sooid).GetMethod("constmethod_to_string", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(System.Sooid) }, null) };
    }
    /// <summary>
    /// The same pairing holds here: method_encode and constmethod_encode both resolve
    /// constmethod_encode with one Sooid parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_encode()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_Sooid).GetMethod("constmethod_encode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(System.Sooid) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_encode()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_Sooid).GetMethod("constmethod_encode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(System.Sooid) }, null) };
    }

}
/// <summary>
/// Adapter for System.IDataSource. It reads Count directly, delegates indexing to a helper, and
/// provides subscribe and unsubscribe so a Binding can follow the source's Changed event.
/// </summary>
public static class TypeAdapter_System_IDataSource
{
    public static Value property_get_count(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((System.IDataSource)__target).Count);
    }
    /// <summary>
    /// The key Value is coerced to int and unboxed, so CoerceValue must return a boxed int; a null
    /// result would throw NullReferenceException. The source and index then go to
    /// QuameRio.brooexposure_IDataSource.subscript_get. For example, a Value coercing to 2 reaches
    /// the helper as (source, 2).
    /// </summary>
    public static Value subscript_get(Binding __binding, object __target, Value __value)
    {
        return __binding.MakeDynamic(QuameRio.brooexposure_IDataSource.subscript_get(((System.IDataSource)__target), (int)__binding.CoerceValue(__value, typeof(int))));
    }
    /// <summary>
    /// Builds a DataSourceChangedDelegate bound to this Binding instance that calls its instance
    /// method Handler1, public or not, which takes one object. The delegate is then added to
    /// Changed. Each call adds another handler, so subscribing twice means two notifications per
    /// change. If Handler1 with that parameter list is not found, GetMethod yields null and
    /// CreateDelegate throws ArgumentNullException.
    /// </summary>
    public static void subscribe(Binding __binding, object __target)
    {
        ((System.IDataSource)__target).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), __binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// A fresh delegate is created instead of reusing the one from subscribe. Removal still works
    /// because two delegates are equal when they share the same target instance and method. The
    /// Binding passed here must be the same instance that was passed to subscribe, or nothing is
    /// removed.
    /// </summary>
    public static void unsubscribe(Binding __binding, object __target)
    {
        ((System.IDataSource)__target).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), __binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }

}
/// <summary>
/// Adapter for Nag. All six properties are read and written directly on the object, with no helper
/// class involved.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Nag
{
    public static Value property_get_url(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).Url);
    }
    public static Value property_get_severity(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).Severity);
    }
    public static Value property_get_popup_title(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).PopupTitle);
    }
    public static Value property_get_popup_body(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).PopupBody);
    }
    public static Value property_get_button_text(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).ButtonText);
    }
    public static Value property_get_alert_text(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.Nag)__target).AlertText);
    }
    /// <summary>
    /// Url and Severity are coerced to string. A null coerced result assigns null.
    /// </summary>
    public static void property_set_url(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).Url = (string)__binding.CoerceValue(__value, typeof(string));
    }
    public static void property_set_severity(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).Severity = (string)__binding.CoerceValue(__value, typeof(string));
    }
    /// <summary>
    /// PopupTitle, PopupBody, ButtonText and AlertText are typed as
    /// IDictionary&lt;string,string&gt;. The incoming Value must coerce to an object that
    /// implements that interface, or the cast throws InvalidCastException.
    /// </summary>
    public static void property_set_popup_title(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).PopupTitle = (System.Collections.Generic.IDictionary<string, string>)__binding.CoerceValue(__value, typeof(System.Collections.Generic.IDictionary<string, string>));
    }
    public static void property_set_popup_body(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).PopupBody = (System.Collections.Generic.IDictionary<string, string>)__binding.CoerceValue(__value, typeof(System.Collections.Generic.IDictionary<string, string>));
    }
    public static void property_set_button_text(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).ButtonText = (System.Collections.Generic.IDictionary<string, string>)__binding.CoerceValue(__value, typeof(System.Collections.Generic.IDictionary<string, string>));
    }
    /// <summary>
    /// Same dictionary coercion as the other text setters. The coerced dictionary replaces the
    /// property's value, and no existing dictionary is merged into.
    /// </summary>
    public static void property_set_alert_text(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.Nag)__target).AlertText = (System.Collections.Generic.IDictionary<string, string>)__binding.CoerceValue(__value, typeof(System.Collections.Generic.IDictionary<string, string>));
    }

}
/// <summary>
/// Adapter for LicenseExpiringSoon. Expiration comes from a helper and can only be read. Type and
/// LicenseId are plain string properties that can be read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LicenseExpiringSoon
{
    /// <summary>
    /// The helper in Zalsabex.Client receives the cast object and computes the expiration. Unlike
    /// the other broker helpers, this one is not under Zalsabex.Client.Models.
    /// </summary>
    public static Value property_get_expiration(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERLicenseExpiringSoon.property_get_expiration(((Zalsabex.Broker.Api.LicenseExpiringSoon)__target)));
    }
    public static Value property_get_type(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.LicenseExpiringSoon)__target).Type);
    }
    public static Value property_get_license_id(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.Broker.Api.LicenseExpiringSoon)__target).LicenseId);
    }
    /// <summary>
    /// Both setters coerce to string before assigning, the same way the Nag string setters do.
    /// </summary>
    public static void property_set_type(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.LicenseExpiringSoon)__target).Type = (string)__binding.CoerceValue(__value, typeof(string));
    }
    public static void property_set_license_id(Binding __binding, object __target, Value __value)
    {
        ((Zalsabex.Broker.Api.LicenseExpiringSoon)__target).LicenseId = (string)__binding.CoerceValue(__value, typeof(string));
    }

}
/// <summary>
/// Adapter for NullDateTime. The ten time-related values are computed by brooexposure_NullDateTime,
/// while IsValid, IsEmpty and AnyEmpty are read directly from the object.
/// </summary>
public static class TypeAdapter_Zalsabex_NullDateTime
{
    /// <summary>
    /// The helper derives total milliseconds and total seconds separately. Neither getter computes
    /// one from the other here.
    /// </summary>
    public static Value property_get_total_milliseconds(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_total_milliseconds(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_total_seconds(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_total_seconds(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_time_as_string(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_time_as_string(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_days_ago(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_days_ago(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_second(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_second(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_minute(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_minute(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_hour(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_hour(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_day(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_day(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_month(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_month(((Zalsabex.NullDateTime)__target)));
    }
    public static Value property_get_year(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(Zalsabex.Client.brooexposure_NullDateTime.property_get_year(((Zalsabex.NullDateTime)__target)));
    }
    /// <summary>
    /// The three flags are read directly rather than through the helper, so they reflect the
    /// NullDateTime's own properties.
    /// </summary>
    public static Value property_get_is_valid(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.NullDateTime)__target).IsValid);
    }
    public static Value property_get_is_empty(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.NullDateTime)__target).IsEmpty);
    }
    public static Value property_get_any_empty(Binding __binding, object __target)
    {
        return __binding.MakeDynamic(((Zalsabex.NullDateTime)__target).AnyEmpty);
    }
    /// <summary>
    /// method_subtract and constmethod_subtract both resolve constmethod_subtract, which takes two
    /// NullDateTime values. The two binding names reach the same code.
    /// </summary>
    public static System.Reflection.MethodBase[] method_subtract()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_NullDateTime).GetMethod("constmethod_subtract", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.NullDateTime), typeof(Zalsabex.NullDateTime) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_subtract()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_NullDateTime).GetMethod("constmethod_subtract", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.NullDateTime), typeof(Zalsabex.NullDateTime) }, null) };
    }

}
