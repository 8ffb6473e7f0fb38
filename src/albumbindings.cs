/*
 * Adapts Album for the Zendazo runtime, and also adapts ListDataSource<Image>, the list type used
 * for images. Album getters come in two kinds: computed ones that delegate to static helpers on
 * brooexposure_BROKERAlbum, and direct member reads, some of which cast to AlbumLite rather than
 * Album. The album has no setters here; actions go through method descriptors that resolve helper
 * methods by reflection for the runtime to call. Album change notification is handed to the
 * helper's Subscribe and Unsubscribe, whereas the list adapter attaches the Binding's Handler1 to
 * its Changed event directly.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using QuameRio;

public static class TypeAdapter_Zalsabex_Broker_Api_Album {
    /// <summary>
    /// Each computed getter, from has_version through kkbox_album, passes the cast Album to the
    /// helper of the same name and wraps whatever that helper returns.
    /// </summary>
    public static Value property_get_has_version(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_has_version(((Album)_obj)));
    }
    public static Value property_get_length_seconds(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_length_seconds(((Album)_obj)));
    }
    public static Value property_get_all_highres_images(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_all_highres_images(((Album)_obj)));
    }
    public static Value property_get_images(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_images(((Album)_obj)));
    }
    public static Value property_get_tidal_album(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_tidal_album(((Album)_obj)));
    }
    public static Value property_get_qobuz_album(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_qobuz_album(((Album)_obj)));
    }
    public static Value property_get_kkbox_album(Binding _cx, object _obj) {
        return _cx.MakeDynamic(brooexposure_BROKERAlbum.property_get_kkbox_album(((Album)_obj)));
    }
    /// <summary>
    /// Reads through AlbumLite, as do release_date, is_live, is_identified, is_compilation and
    /// is_bootleg. These getters accept any object castable to AlbumLite, while the other direct
    /// getters require an Album.
    /// </summary>
    public static Value property_get_version(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).Version);
    }
    public static Value property_get_tracks(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).Tracks);
    }
    public static Value property_get_source_album_ids(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).SourceAlbumIds);
    }
    public static Value property_get_review(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).Review);
    }
    public static Value property_get_release_date(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).ReleaseDate);
    }
    public static Value property_get_product_code(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).ProductCode);
    }
    public static Value property_get_metadata_genres(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).MetadataGenres);
    }
    public static Value property_get_local_genres(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).LocalGenres);
    }
    public static Value property_get_is_missing_tracks(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).IsMissingTracks);
    }
    public static Value property_get_is_loading(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).IsLoading);
    }
    public static Value property_get_is_live(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).IsLive);
    }
    public static Value property_get_is_identified(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).IsIdentified);
    }
    public static Value property_get_is_identification_in_progress(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).IsIdentificationInProgress);
    }
    public static Value property_get_is_compilation(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).IsCompilation);
    }
    public static Value property_get_is_bootleg(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((AlbumLite)_obj).IsBootleg);
    }
    public static Value property_get_is_available(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).IsAvailable);
    }
    public static Value property_get_external_album_id(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).ExternalAlbumId);
    }
    public static Value property_get_edit_genres(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).EditGenres);
    }
    public static Value property_get_country(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).Country);
    }
    public static Value property_get_catalog_number(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).CatalogNumber);
    }
    public static Value property_get_associated_images(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).AssociatedImages);
    }
    public static Value property_get_associated_documents(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).AssociatedDocuments);
    }
    public static Value property_get_alternate_versions_ready(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).AlternateVersionsReady);
    }
    public static Value property_get_alternate_versions(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).AlternateVersions);
    }
    public static Value property_get_alternate_album_versions(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Album)_obj).AlternateAlbumVersions);
    }
    /// <summary>
    /// The helper takes an Action&lt;MarkdownConverter.BrooDocument&gt;, so the document is
    /// delivered through that callback rather than as a return value.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_show_notes_document() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERAlbum).GetMethod("method_get_show_notes_document", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(global::System.Action<global::Zalsabex.Client.Models.MarkdownConverter.BrooDocument>) }, null) };
    }
    /// <summary>
    /// Same callback pattern, delivering a LocalizedDescriptionContainer.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_localized_review() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERAlbum).GetMethod("method_get_localized_review", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(global::System.Action<global::Zalsabex.Broker.Api.LocalizedDescriptionContainer>) }, null) };
    }
    /// <summary>
    /// set_main_image and delete_image both take the Album and one string, so their lookups differ
    /// only by name; renaming either helper makes its descriptor null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_main_image() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERAlbum).GetMethod("method_set_main_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(string) }, null) };
    }
    public static System.Reflection.MethodBase[] method_delete_image() {
        return new System.Reflection.MethodBase[] { typeof(brooexposure_BROKERAlbum).GetMethod("method_delete_image", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(string) }, null) };
    }
    /// <summary>
    /// Resolves a parameterless instance Destroy on Album, in the same way as the ImageShare
    /// adapter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        return new System.Reflection.MethodBase[] { typeof(Album).GetMethod("Destroy", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null) };
    }
    /// <summary>
    /// Unlike the ImageShare adapter, the event wiring is left to the helper, which receives the
    /// Binding's _cx field rather than the Binding itself; unsubscribe passes the same field.
    /// </summary>
    public static void subscribe(Binding _cx, object _obj) {
        brooexposure_BROKERAlbum.Subscribe(((Album)_obj), _cx._cx);
    }
    public static void unsubscribe(Binding _cx, object _obj) {
        brooexposure_BROKERAlbum.Unsubscribe(((Album)_obj), _cx._cx);
    }
}
/// <summary>
/// Gives the runtime a count, index lookup, integer subscript and change events over a
/// ListDataSource&lt;Image&gt;.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_Image_l {
    public static Value property_get_count(Binding _cx, object _obj) {
        // Wraps the list's property_count member.
        return _cx.MakeDynamic(((ListDataSource<Image>)_obj).property_count);
    }
    /// <summary>
    /// Both method_index_of and constmethod_index_of resolve the same instance method,
    /// constmethod_index_of(Image), so either runtime name reaches one implementation.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() {
        return new System.Reflection.MethodBase[] { typeof(ListDataSource<global::Zalsabex.Broker.Api.Image>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Image) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_index_of() {
        return new System.Reflection.MethodBase[] { typeof(ListDataSource<global::Zalsabex.Broker.Api.Image>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Image) }, null) };
    }
    /// <summary>
    /// The index Value is coerced to int first; for example, a value coerced to 2 becomes
    /// subscript_get(2). This adapter does no range check and passes the index straight through.
    /// </summary>
    public static Value subscript_get(Binding _cx, object _obj, Value _i0) {
        return _cx.MakeDynamic(((ListDataSource<Image>)_obj).subscript_get((int)_cx.CoerceValue(_i0, typeof(int))));
    }
    /// <summary>
    /// Changed is a DataSourceChangedDelegate, so Handler1(object) is bound as that delegate type.
    /// </summary>
    public static void subscribe(Binding _cx, object _obj) {
        ((ListDataSource<Image>)_obj).Changed += (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Builds an equal delegate, with the same Binding target and the same Handler1 method, so -=
    /// removes the one added by subscribe. This only works if the Binding is the same one subscribe
    /// received.
    /// </summary>
    public static void unsubscribe(Binding _cx, object _obj) {
        ((ListDataSource<Image>)_obj).Changed -= (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), _cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
