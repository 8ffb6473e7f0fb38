/// <summary>
/// Static entry points that expose TagBase to the Zendazo runtime: two property readers, plus one
/// lookup per operation that returns the matching static method on brooexposure_BROKERTagBase. Each
/// of those methods takes the TagBase itself as its first parameter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TagBase {
    /// <summary>
    /// Each reader casts arg1 to the target type, boxes the value with (object) and hands it to
    /// arg0.MakeDynamic to wrap it as a runtime Value. A null arg1 passes the cast but throws
    /// NullReferenceException at the member access. An object of another type throws
    /// InvalidCastException at the cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tag_id(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TagBase)arg1).TagId);
    }
    /// <summary>
    /// Broker is read straight off the instance; the same cast and null rules as TagId apply.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_broker(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.TagBase)arg1).Broker);
    }
    /// <summary>
    /// Each lookup builds a one-element MethodBase array and searches both public and non-public
    /// static members. The name and the full parameter list must match exactly. If nothing matches,
    /// GetMethod returns null and the array holds null rather than throwing, so renaming or
    /// retyping a target method fails only when the caller uses the entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_generate_bookmark_id() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // The second parameter is an Action<string>, so this method hands its string result to a
        // callback rather than returning it.
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_generate_bookmark_id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Each remove lookup pairs the TagBase with an IList of the item type being removed; here the
    /// list holds Playlist.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_playlists() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_playlists", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Playlist>) }, null);
        return @as;
    }
    /// <summary>
    /// Genres are passed as GenreLite, not as a full genre type. The exact Type in this array must
    /// stay in step with the target method's parameter, or the lookup yields null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_genres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_genres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>) }, null);
        return @as;
    }
    /// <summary>
    /// Works are passed as an IList of WorkBase.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_works() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_works", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Composers use the same IList&lt;PerformerBase&gt; parameter type as performers. For these
    /// two lookups, only the name string tells the targets apart.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_composers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_composers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Same signature as method_remove_composers; only the name differs, so both strings must keep
    /// their exact spelling and case.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_performers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_performers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Albums are passed as an IList of AlbumBase.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_albums() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_albums", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Tracks are passed as an IList of TrackBase.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_tracks() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_tracks", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>) }, null);
        return @as;
    }
    /// <summary>
    /// The list element type for tags is TagLite, not TagBase, even though the first parameter is a
    /// TagBase.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_tags() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_remove_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TagLite>) }, null);
        return @as;
    }
    /// <summary>
    /// Each add lookup mirrors its remove counterpart with the same parameter types. A change to an
    /// item type in brooexposure_BROKERTagBase has to be made in both entries.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_playlists() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_playlists", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Playlist>) }, null);
        return @as;
    }
    /// <summary>
    /// Genres again use GenreLite, matching method_remove_genres.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_genres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_genres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>) }, null);
        return @as;
    }
    /// <summary>
    /// Works use WorkBase, matching method_remove_works.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_works() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_works", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Composers again share PerformerBase with performers; only the name string selects the
    /// target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_composers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_composers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Identical parameter list to method_add_composers; only the name string selects this target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_performers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_performers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Albums use AlbumBase, matching method_remove_albums.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_albums() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_albums", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Tracks use TrackBase, matching method_remove_tracks.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_tracks() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_tracks", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>) }, null);
        return @as;
    }
    /// <summary>
    /// Tags use TagLite, matching method_remove_tags.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_tags() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_BROKERTagBase).GetMethod("method_add_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TagBase), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TagLite>) }, null);
        return @as;
    }
}
/// <summary>
/// Adapter for Location: property readers, a lookup for a single static method, and a
/// subscribe/unsubscribe pair. The pair attaches the Binding to the Location's Changed event so the
/// runtime can learn when values change.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Location {
    /// <summary>
    /// Unlike most readers here, this value is computed by a static helper on
    /// brooexposure_BROKERLocation, which receives the cast Location, instead of being read from a
    /// Location property.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_last_scan_time(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLocation.property_get_last_scan_time((Zalsabex.Broker.Api.Location)arg1));
    }
    /// <summary>
    /// Free space comes from the same static helper class, not from a Location member.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_free_mb(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLocation.property_get_free_mb((Zalsabex.Broker.Api.Location)arg1));
    }
    /// <summary>
    /// Total space also goes through brooexposure_BROKERLocation, unlike the direct TotalSpaceMb
    /// read on ImportLocationInfo further down.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_total_mb(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLocation.property_get_total_mb((Zalsabex.Broker.Api.Location)arg1));
    }
    /// <summary>
    /// From here on, the readers take values straight from Location properties with the usual cast,
    /// box and MakeDynamic steps.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).Type);
    }
    /// <summary>
    /// The Supports readers expose per-location capability flags as read-only values; this adapter
    /// has no setters for them.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_supports_remove(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsRemove);
    }
    public static Zendazo.Runtime.Value property_get_supports_real_time_watching(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsRealTimeWatching);
    }
    public static Zendazo.Runtime.Value property_get_supports_options_edit(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsOptionsEdit);
    }
    public static Zendazo.Runtime.Value property_get_supports_location_edit(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsLocationEdit);
    }
    public static Zendazo.Runtime.Value property_get_supports_import(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsImport);
    }
    public static Zendazo.Runtime.Value property_get_supports_force_scan(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsForceScan);
    }
    public static Zendazo.Runtime.Value property_get_supports_enable_disable(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).SupportsEnableDisable);
    }
    /// <summary>
    /// ScannedFileCount is read as stored, with no arithmetic against MusicFileCount or any other
    /// count.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_scanned_file_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).ScannedFileCount);
    }
    public static Zendazo.Runtime.Value property_get_offline_reason(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).OfflineReason);
    }
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).Name);
    }
    public static Zendazo.Runtime.Value property_get_music_file_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).MusicFileCount);
    }
    public static Zendazo.Runtime.Value property_get_location_id(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).LocationId);
    }
    public static Zendazo.Runtime.Value property_get_is_scanning(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).IsScanning);
    }
    public static Zendazo.Runtime.Value property_get_is_online(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).IsOnline);
    }
    public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).IsEnabled);
    }
    /// <summary>
    /// The returned ImportInfo object is wrapped as it is; its own fields are exposed through a
    /// separate adapter when it is typed as ImportLocationInfo.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_import_info(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).ImportInfo);
    }
    public static Zendazo.Runtime.Value property_get_focus_display_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).FocusDisplayName);
    }
    public static Zendazo.Runtime.Value property_get_display_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).DisplayName);
    }
    public static Zendazo.Runtime.Value property_get_config(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).Config);
    }
    public static Zendazo.Runtime.Value property_get_category(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Location)arg1).Category);
    }
    /// <summary>
    /// This target takes only the Location and is static, so the Location is passed as an ordinary
    /// argument rather than as the call target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_select_import_location() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.brooexposure_BROKERLocation).GetMethod("method_select_import_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Location) }, null);
        return @as;
    }
    /// <summary>
    /// CreateDelegate binds arg0 as the target of the instance method Handler1(object).
    /// Action&lt;Location&gt; can bind to it because a Location argument converts to object. If
    /// Handler1 were missing, GetMethod would return null and CreateDelegate would throw. Each call
    /// adds another handler, so two subscribes cause two notifications per Changed event.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.Location)arg1).Changed += (System.Action<Zalsabex.Broker.Api.Location>)(object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Location>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// This works with a freshly built delegate because delegate equality compares target and
    /// method. It removes one matching handler added by subscribe with the same arg0. If none is
    /// attached, Changed is left unchanged and nothing throws.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.Location)arg1).Changed -= (System.Action<Zalsabex.Broker.Api.Location>)(object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Location>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Adapter for ImportLocationInfo: two space readers and the same change-event pair used for
/// Location.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ImportLocationInfo {
    /// <summary>
    /// Space values are read directly from properties here, in contrast to Location's free and
    /// total values, which go through brooexposure_BROKERLocation.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_total_space_mb(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ImportLocationInfo)arg1).TotalSpaceMb);
    }
    public static Zendazo.Runtime.Value property_get_free_space_mb(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ImportLocationInfo)arg1).FreeSpaceMb);
    }
    /// <summary>
    /// Same binding of Handler1 on arg0 as for Location, but typed as
    /// Action&lt;ImportLocationInfo&gt;. unsubscribe only detaches the handler if it is given the
    /// same Binding instance that was subscribed.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.ImportLocationInfo)arg1).Changed += (System.Action<Zalsabex.Broker.Api.ImportLocationInfo>)(object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ImportLocationInfo>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// The removal matches on target and method, so one call undoes exactly one earlier subscribe
    /// for this Binding.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Broker.Api.ImportLocationInfo)arg1).Changed -= (System.Action<Zalsabex.Broker.Api.ImportLocationInfo>)(object)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ImportLocationInfo>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Adapter for StorageConfig with read-only property readers only. Unlike Location and
/// ImportLocationInfo, it defines no subscribe or unsubscribe pair.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_StorageConfig {
    /// <summary>
    /// Each reader boxes the property value, so value-type settings reach MakeDynamic as objects.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_respect_bgwork_schedule(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).RespectBgWorkSchedule);
    }
    public static Zendazo.Runtime.Value property_get_rescan_delay(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).RescanDelay);
    }
    public static Zendazo.Runtime.Value property_get_location(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).Location);
    }
    public static Zendazo.Runtime.Value property_get_ignore_playlists(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).IgnorePlaylists);
    }
    /// <summary>
    /// IgnorePatterns is wrapped as a single value; its contents are not copied or transformed
    /// here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_ignore_patterns(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).IgnorePatterns);
    }
    public static Zendazo.Runtime.Value property_get_ignore_itunes(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.StorageConfig)arg1).IgnoreItunes);
    }
}
/// <summary>
/// Adapter for BrowserFocus. Its lookups search instance methods, unlike the static helper lookups
/// above, so whatever invokes them must supply a BrowserFocus as the call target.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_BrowserFocus {
    public static System.Reflection.MethodBase[] method_remove() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // Remove is matched on a single FocusUnit parameter, which selects that overload if others
        // exist.
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.BrowserFocus).GetMethod("Remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Client.Models.FocusUnit) }, null);
        return @as;
    }
    public static System.Reflection.MethodBase[] method_discard() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // An empty Type array picks the parameterless Discard overload; passing null instead of
        // the array would throw ArgumentNullException.
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.BrowserFocus).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// The delegate type here is DataSourceChangedDelegate, not an Action. CreateDelegate throws if
    /// Handler1(object) is not compatible with that delegate's signature.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.BrowserFocus)arg1).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Detaches one handler matching this Binding and Handler1, mirroring subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.BrowserFocus)arg1).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Adapter for VirtualPlaylistItemBrowser. Deleted is read directly, the other readers use
/// property_* members, and playlist is the only value with a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualPlaylistItemBrowser {
    public static Zendazo.Runtime.Value property_get_deleted(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).Deleted);
    }
    /// <summary>
    /// The selection readers all cast to VirtualPlaylistItemBrowser and return the
    /// property_selection_* member as it is, without counting or filtering in the adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selection_tags(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_tags);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_all_kkbox(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_all_kkbox);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_all_qobuz(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_all_qobuz);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_all_tidal(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_all_tidal);
    }
    /// <summary>
    /// Each count reader returns one precomputed property_selection_* member; the counts are not
    /// combined or checked against each other here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selection_is_playable_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_playable_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_not_is_hidden_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_not_is_hidden_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_hidden_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_hidden_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_banned_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_banned_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_is_favorite_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_is_favorite_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_exportable_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_exportable_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_editable_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_editable_count);
    }
    /// <summary>
    /// Removable and addable listen-later counts are separate members, read independently of each
    /// other.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selection_removable_listen_later_items_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_removable_listen_later_items_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_addable_listen_later_items_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_addable_listen_later_items_count);
    }
    public static Zendazo.Runtime.Value property_get_selection_supports_add_to_library(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_supports_add_to_library);
    }
    public static Zendazo.Runtime.Value property_get_selection_supports_export(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_supports_export);
    }
    public static Zendazo.Runtime.Value property_get_selection_contains_local_items(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_contains_local_items);
    }
    public static Zendazo.Runtime.Value property_get_selection_contains_library_items(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_selection_contains_library_items);
    }
    /// <summary>
    /// Reads the same property_playlist member that property_set_playlist writes, so a value set
    /// through the binding reads back through here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_playlist(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_playlist);
    }
    /// <summary>
    /// arg0.CoerceValue converts the runtime Value to Playlist, and the result is cast through
    /// object before assignment. A null result sets property_playlist to null. A result of another
    /// type throws InvalidCastException before the assignment, leaving the old playlist in place.
    /// </summary>
    public static void property_set_playlist(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) {
        ((Zalsabex.Client.Models.VirtualPlaylistItemBrowser)arg1).property_playlist = (Zalsabex.Broker.Api.Playlist)(object)arg0.CoerceValue(arg2, typeof(Zalsabex.Broker.Api.Playlist));
    }
}
