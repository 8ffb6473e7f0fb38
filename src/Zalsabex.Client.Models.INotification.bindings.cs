/// <summary>
/// Lets the Zendazo runtime read an INotification through a Binding. Each property getter casts the
/// untyped instance to INotification, reads one value and wraps it with MakeDynamic. Each method_
/// function uses reflection to return the method the runtime may invoke for an action. The
/// notification type getter and dismiss go through static helpers on brooexposure_INotification
/// that take the notification as an argument, while the title, button texts and other values come
/// straight from the interface. subscribe and unsubscribe attach and detach the Binding on Changed,
/// and they only pair up when given the same Binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_INotification {
    /// <summary>
    /// A non-INotification arg1 makes the cast throw InvalidCastException before the helper runs,
    /// and the helper's result is passed as object to MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_notification_type(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_INotification.property_get_notification_type((Zalsabex.Client.Models.INotification)arg1));
    }
    /// <summary>
    /// Reads the interface property directly; the remaining getters follow the same cast, read and
    /// wrap steps with only the property changed.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Title);
    }
    public static Zendazo.Runtime.Value property_get_subtitle(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Subtitle);
    }
    public static Zendazo.Runtime.Value property_get_status_text(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).StatusText);
    }
    public static Zendazo.Runtime.Value property_get_started(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Started);
    }
    public static Zendazo.Runtime.Value property_get_percent(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Percent);
    }
    public static Zendazo.Runtime.Value property_get_notification_id(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).NotificationId);
    }
    public static Zendazo.Runtime.Value property_get_finished(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Finished);
    }
    public static Zendazo.Runtime.Value property_get_dismissable(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Dismissable);
    }
    public static Zendazo.Runtime.Value property_get_button2_text(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Button2Text);
    }
    public static Zendazo.Runtime.Value property_get_button1_text(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.INotification)arg1).Button1Text);
    }
    /// <summary>
    /// Returns a one-element array holding the static brooexposure_INotification.method_dismiss,
    /// whose only parameter is the notification. BindingFlags.Static with that exact type list
    /// selects it, and a failed lookup leaves the element null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_dismiss() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_INotification).GetMethod("method_dismiss", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.INotification) }, null);
        return @as;
    }
    /// <summary>
    /// Unlike dismiss, Button2 is an instance method on the interface itself. The empty Type array
    /// matches only its parameterless overload, and the reflection lookup and the array are redone
    /// on every call.
    /// </summary>
    public static System.Reflection.MethodBase[] method_button2() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.INotification).GetMethod("Button2", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    public static System.Reflection.MethodBase[] method_button1() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.INotification).GetMethod("Button1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Creates a delegate bound to this Binding's Handler1 and adds it to Changed. If Handler1 with
    /// an object parameter cannot be found, GetMethod yields null and CreateDelegate throws
    /// ArgumentNullException.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.INotification)arg1).Changed += (Base.Callback<Zalsabex.Client.Models.INotification>)(object)System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.INotification>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal works because delegates built from the same target and method compare equal, so this
    /// new delegate matches the one subscribe added.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.INotification)arg1).Changed -= (Base.Callback<Zalsabex.Client.Models.INotification>)(object)System.Delegate.CreateDelegate(typeof(Base.Callback<Zalsabex.Client.Models.INotification>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
