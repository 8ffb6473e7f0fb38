/// <summary>
/// Attaches and detaches a runtime Binding as a listener on an ErrorEvent's Changed event.
/// subscribe and unsubscribe build the same handler delegate, so a later unsubscribe with the same
/// Binding removes what subscribe added.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ErrorEvent {
    /// <summary>
    /// Casts arg1 to ErrorEvent and binds the Binding's Handler1 instance method, which is found by
    /// its single object parameter.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.ErrorEvent)arg1).Changed += (Base.Callback<Zalsabex.Client.Models.INotification>)(object)System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.INotification>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// The rebuilt delegate has the same target and method as the one added, so it compares equal
    /// and -= removes it.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.ErrorEvent)arg1).Changed -= (Base.Callback<Zalsabex.Client.Models.INotification>)(object)System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.INotification>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
