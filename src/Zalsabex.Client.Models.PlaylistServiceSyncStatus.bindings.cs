/// <summary>
/// Exposes a PlaylistServiceSyncStatus to the Zendazo runtime. Five getters cast the instance, read
/// a track count, the status, the service name or the last sync data, and wrap the value with
/// MakeDynamic. Three method_ functions hand back the reflected parameterless Retain, Reset and
/// Release instance methods. No subscribe or unsubscribe is defined for this type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PlaylistServiceSyncStatus {
    /// <summary>
    /// Returns whatever TotalUntranslatedTrackCount holds, with no range check and no comparison
    /// against TotalTrackCount applied here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_total_untranslated_track_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistServiceSyncStatus)arg1).TotalUntranslatedTrackCount);
    }
    public static Zendazo.Runtime.Value property_get_total_track_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistServiceSyncStatus)arg1).TotalTrackCount);
    }
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistServiceSyncStatus)arg1).Status);
    }
    public static Zendazo.Runtime.Value property_get_service_name(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistServiceSyncStatus)arg1).ServiceName);
    }
    public static Zendazo.Runtime.Value property_get_last_sync_data(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistServiceSyncStatus)arg1).LastSyncData);
    }
    /// <summary>
    /// The empty Type array matches only a parameterless Retain; if none exists, the single array
    /// element is null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_retain() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistServiceSyncStatus).GetMethod("Retain", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Reset is resolved the same way, with a new array and a fresh reflection lookup each time the
    /// runtime asks for it.
    /// </summary>
    public static System.Reflection.MethodBase[] method_reset() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistServiceSyncStatus).GetMethod("Reset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Release is looked up independently of Retain, and nothing in this adapter ties the two calls
    /// together.
    /// </summary>
    public static System.Reflection.MethodBase[] method_release() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistServiceSyncStatus).GetMethod("Release", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
}
