/*
 * Lets the Zendazo runtime read an ExternalSourceControl and follow its changes. Each getter casts
 * the object to ExternalSourceControl and wraps one of its properties with binding.MakeDynamic; a
 * target of another type throws InvalidCastException. No setters are offered, so these values are
 * read-only from the runtime side. subscribe and unsubscribe pair up around the control's Changed
 * event, adding and then removing a delegate over the binding's Handler1.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ExternalSourceControl
{
    /// <summary>
    /// The property is read on every call, never cached in the adapter.
    /// </summary>
    public static Value property_get_unique_id(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).UniqueId);
    }

    public static Value property_get_extension_publisher(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).ExtensionPublisher);
    }

    public static Value property_get_extension_display_name(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).ExtensionDisplayName);
    }

    public static Value property_get_display_name(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).DisplayName);
    }

    /// <summary>
    /// Handler1 takes object, so it can be bound to Action&lt;ExternalSourceControl&gt;; the
    /// delegate's target is this binding, and each call adds another handler.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).Changed +=
            (Action<global::Zalsabex.Broker.Api.ExternalSourceControl>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.ExternalSourceControl>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// The recreated delegate has the same target and method, so it equals the subscribed one and
    /// -= removes it; without a prior subscribe nothing changes.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Broker.Api.ExternalSourceControl)obj).Changed -=
            (Action<global::Zalsabex.Broker.Api.ExternalSourceControl>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.ExternalSourceControl>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
