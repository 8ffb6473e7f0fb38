/// <summary>
/// Exposes the Notifications collection to the Zendazo runtime. Two getters return the Updated and
/// Count values wrapped by MakeDynamic, and two method_ functions give the reflected remove helper
/// and the MarkUpdated method. subscribe and unsubscribe connect a Binding to the collection's
/// Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Notifications {
    public static Zendazo.Runtime.Value property_get_updated(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Notifications)arg1).Updated);
    }
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Notifications)arg1).Count);
    }
    /// <summary>
    /// Resolves the static helper brooexposure_Notifications.method_remove, whose parameters are
    /// the collection and then the INotification. The runtime therefore passes the collection
    /// explicitly as the first argument instead of as the call target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_Notifications).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.Notifications), typeof(Zalsabex.Client.Models.INotification) }, null);
        return @as;
    }
    /// <summary>
    /// MarkUpdated is matched only in its overload with exactly one bool parameter; any other
    /// signature leaves the array element null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_mark_updated() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Notifications).GetMethod("MarkUpdated", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(bool) }, null);
        return @as;
    }
    /// <summary>
    /// Changed here is a System.DataSourceChangedDelegate rather than the INotification callback.
    /// The same Handler1 taking object is still bound to this Binding.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Notifications)arg1).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// A delegate rebuilt from the same Binding and Handler1 compares equal to the added one, so it
    /// is removed.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Notifications)arg1).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
