/// <summary>
/// Exposes the Playlists model to the Zendazo runtime. Getters cast the instance and wrap a value
/// with MakeDynamic. The five supports_ flags come from static brooexposure_Playlists helpers,
/// while the sync objects, folders and playlist lists are read straight from properties. Each
/// method_ function returns a one-element MethodBase array found by exact parameter types. The
/// duplicate checks, playlist improver, cover and smart update actions point at static
/// brooexposure_Playlists helpers that take the Playlists object first. The owner, rename, create
/// and clone actions point at Playlists instance methods, and most actions take an Action callback
/// as their last parameter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Playlists {
    public static Zendazo.Runtime.Value property_get_supports_playlist_cover_images(Zendazo.Runtime.Binding arg0, object arg1) {
        // global:: resolves brooexposure_Playlists from the global namespace, unlike the
        // INotification helper, which sits inside Zalsabex.Client.Models.
        return arg0.MakeDynamic((object)global::brooexposure_Playlists.property_get_supports_playlist_cover_images((Zalsabex.Client.Models.Playlists)arg1));
    }
    public static Zendazo.Runtime.Value property_get_supports_playlist_insertion_parameters(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)global::brooexposure_Playlists.property_get_supports_playlist_insertion_parameters((Zalsabex.Client.Models.Playlists)arg1));
    }
    public static Zendazo.Runtime.Value property_get_supports_smart_playlists(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)global::brooexposure_Playlists.property_get_supports_smart_playlists((Zalsabex.Client.Models.Playlists)arg1));
    }
    public static Zendazo.Runtime.Value property_get_supports_playlist_improver(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)global::brooexposure_Playlists.property_get_supports_playlist_improver((Zalsabex.Client.Models.Playlists)arg1));
    }
    public static Zendazo.Runtime.Value property_get_supports_playlist_parameters(Zendazo.Runtime.Binding arg0, object arg1) {
        // Each supports_ getter passes the cast Playlists object into its helper, so what the
        // runtime sees is the helper's return value rather than a Playlists property.
        return arg0.MakeDynamic((object)global::brooexposure_Playlists.property_get_supports_playlist_parameters((Zalsabex.Client.Models.Playlists)arg1));
    }
    public static Zendazo.Runtime.Value property_get_tidal_sync(Zendazo.Runtime.Binding arg0, object arg1) {
        // From here on, getters read Playlists properties directly instead of going through the
        // static helpers.
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).TidalSync);
    }
    /// <summary>
    /// Exposes LocalPlaylists under the name eldelin.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_eldelin(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).LocalPlaylists);
    }
    public static Zendazo.Runtime.Value property_get_root_folder(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).RootFolder);
    }
    public static Zendazo.Runtime.Value property_get_qobuz_sync(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).QobuzSync);
    }
    public static Zendazo.Runtime.Value property_get_kkbox_sync(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).KKBoxSync);
    }
    public static Zendazo.Runtime.Value property_get_all_playlist_folders(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).AllPlaylistFolders);
    }
    /// <summary>
    /// The runtime name all maps to AllPlaylists, while all_playlist_folders maps to
    /// AllPlaylistFolders, so binding names do not always mirror property names.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_all(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Playlists)arg1).AllPlaylists);
    }
    /// <summary>
    /// Finds the static helper whose parameters are the Playlists object, a Playlist, an IList of
    /// Playlist and an Action&lt;object&gt; callback. The parameter types must match exactly, or
    /// the array holds null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_check_duplicate_playlists() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // The array element type is MethodBase, so static helpers and instance methods fit the
        // same slot.
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_check_duplicate_playlists", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Playlist>), typeof(System.Action<object>) }, null);
        return @as;
    }
    /// <summary>
    /// Has the same shape as the playlist check, except that the list holds PerformanceBase items.
    /// </summary>
    public static System.Reflection.MethodBase[] method_check_duplicate_performances() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_check_duplicate_performances", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformanceBase>), typeof(System.Action<object>) }, null);
        return @as;
    }
    /// <summary>
    /// Composers and performers both use IList&lt;PerformerBase&gt;, so only the helper name tells
    /// these two lookups apart.
    /// </summary>
    public static System.Reflection.MethodBase[] method_check_duplicate_composers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_check_duplicate_composers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>), typeof(System.Action<object>) }, null);
        return @as;
    }
    public static System.Reflection.MethodBase[] method_check_duplicate_performers() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_check_duplicate_performers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>), typeof(System.Action<object>) }, null);
        return @as;
    }
    /// <summary>
    /// Media are passed as an IList&lt;long&gt; rather than as a list of model objects.
    /// </summary>
    public static System.Reflection.MethodBase[] method_check_duplicate_media() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_check_duplicate_media", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Collections.Generic.IList<long>), typeof(System.Action<object>) }, null);
        return @as;
    }
    /// <summary>
    /// Releasing and generating the playlist improver take only the Playlists object and a
    /// Playlist, with no callback, unlike the other helper lookups.
    /// </summary>
    public static System.Reflection.MethodBase[] method_release_playlist_improver() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_release_playlist_improver", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist) }, null);
        return @as;
    }
    public static System.Reflection.MethodBase[] method_generate_playlist_improver() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_generate_playlist_improver", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist) }, null);
        return @as;
    }
    /// <summary>
    /// The smart playlist update helper takes both album and track query criteria, followed by an
    /// Action&lt;string&gt; callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_update_smart_playlist() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_update_smart_playlist", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.AlbumQueryCriteria), typeof(Zalsabex.Broker.Api.TrackQueryCriteria), typeof(System.Action<string>) }, null);
        return @as;
    }
    public static System.Reflection.MethodBase[] method_remove_playlist_cover() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_remove_playlist_cover", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Setting a cover takes an Image argument between the Playlist and the callback, which the
    /// remove helper does not take.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_playlist_cover() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(global::brooexposure_Playlists).GetMethod("method_set_playlist_cover", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Playlists), typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.Image), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// From here on, the lookups target Playlists instance methods with BindingFlags.Instance, so
    /// the Playlists object is the call target rather than a first argument.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_playlist_owner() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Playlists).GetMethod("SetPlaylistOwner", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.Profile), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// RenamePlaylist takes a nullable bool after the string. The Type array must list
    /// System.Nullable&lt;bool&gt;, because plain bool would not match.
    /// </summary>
    public static System.Reflection.MethodBase[] method_rename_playlist() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Playlists).GetMethod("RenamePlaylist", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Playlist), typeof(string), typeof(System.Nullable<bool>), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// CreateSmartPlaylist takes a Profile, a string, an optional Sooid, album and track criteria,
    /// and a callback receiving a string and a Playlist.
    /// </summary>
    public static System.Reflection.MethodBase[] method_create_smart_playlist() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // System.Nullable<System.Sooid> must match exactly; a method declared with a non-nullable
        // Sooid would not be found.
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Playlists).GetMethod("CreateSmartPlaylist", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(string), typeof(System.Nullable<System.Sooid>), typeof(Zalsabex.Broker.Api.AlbumQueryCriteria), typeof(Zalsabex.Broker.Api.TrackQueryCriteria), typeof(System.Action<string, Zalsabex.Broker.Api.Playlist>) }, null);
        return @as;
    }
    /// <summary>
    /// CreatePlaylist differs from the smart variant by having a bool in place of the two criteria,
    /// and both use Action&lt;string, Playlist&gt; callbacks.
    /// </summary>
    public static System.Reflection.MethodBase[] method_create_playlist() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Playlists).GetMethod("CreatePlaylist", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(string), typeof(bool), typeof(System.Nullable<System.Sooid>), typeof(System.Action<string, Zalsabex.Broker.Api.Playlist>) }, null);
        return @as;
    }
    /// <summary>
    /// ClonePlaylistToLocal orders its parameters as Profile, bool and then Playlist, so the bool
    /// comes before the playlist here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clone_playlist_to_local() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        // If the callback type of ClonePlaylistToLocal changed to anything but Action<string,
        // Playlist>, this lookup would return null and the runtime would receive a null entry.
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Playlists).GetMethod("ClonePlaylistToLocal", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(bool), typeof(Zalsabex.Broker.Api.Playlist), typeof(System.Action<string, Zalsabex.Broker.Api.Playlist>) }, null);
        return @as;
    }
}
