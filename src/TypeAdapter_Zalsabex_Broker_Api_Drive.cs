/*
 * Reads six values of a Zalsabex.Broker.Api.Drive, each cast from arg1, boxed and wrapped by
 * arg0.MakeDynamic. It also attaches or detaches the binding's Handler1 on the drive's Changed
 * event. There are no setters, so these values are read-only here. Each getter reads the live
 * property, so a caller wanting current values after Changed fires must call the getters again.
 */
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Drive
{
    /// <summary>
    /// A non-Drive arg1 throws InvalidCastException in every getter, and a null one throws
    /// NullReferenceException.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).Type); }

    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).Title); }

    public static Zendazo.Runtime.Value property_get_subtitle(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).Subtitle); }

    public static Zendazo.Runtime.Value property_get_is_removable(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).IsRemovable); }

    public static Zendazo.Runtime.Value property_get_error(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).Error); }

    public static Zendazo.Runtime.Value property_get_broker_id(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.Drive)arg1).BrokerId); }

    /// <summary>
    /// Handler1 takes object while the delegate passes a Drive; CreateDelegate accepts this
    /// parameter variance for a reference-type argument.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.Drive)value).Changed += (System.Action<Zalsabex.Broker.Api.Drive>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Drive>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }

    /// <summary>
    /// Removal succeeds only for the same binding and drive, because the rebuilt delegate is
    /// matched by its target and method.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object value) { ((Zalsabex.Broker.Api.Drive)value).Changed -= (System.Action<Zalsabex.Broker.Api.Drive>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Drive>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));  }
}
