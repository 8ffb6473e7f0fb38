/// <summary>
/// Gives the Zendazo runtime read and write access to a SyncData. Getters wrap the untranslated
/// count, total count and status with MakeDynamic, and setters coerce an incoming runtime Value to
/// the property's type before assigning it.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SyncData {
    public static Zendazo.Runtime.Value property_get_untranslated_track_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.SyncData)arg1).UntranslatedTrackCount);
    }
    public static Zendazo.Runtime.Value property_get_total_track_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.SyncData)arg1).TotalTrackCount);
    }
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.SyncData)arg1).Status);
    }
    /// <summary>
    /// CoerceValue is asked for an int and its result is unboxed to int. An incompatible boxed type
    /// throws InvalidCastException and null throws NullReferenceException, and either way the
    /// property keeps its old value.
    /// </summary>
    public static void property_set_untranslated_track_count(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) {
        ((Zalsabex.Client.Models.SyncData)arg1).UntranslatedTrackCount = (int)(object)arg0.CoerceValue(arg2, typeof(int));
    }
    public static void property_set_total_track_count(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) {
        ((Zalsabex.Client.Models.SyncData)arg1).TotalTrackCount = (int)(object)arg0.CoerceValue(arg2, typeof(int));
    }
    /// <summary>
    /// Status is coerced toward SyncStatus and cast the same way, so the assignment happens only if
    /// that cast accepts what CoerceValue returns.
    /// </summary>
    public static void property_set_status(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) {
        ((Zalsabex.Client.Models.SyncData)arg1).Status = (Zalsabex.Client.Models.SyncStatus)(object)arg0.CoerceValue(arg2, typeof(Zalsabex.Client.Models.SyncStatus));
    }
}
