/*
 * Gives the Zendazo runtime read access to an ExternalVolumeControl's identifier and naming
 * properties and a hook on its Changed event. Each getter casts the target and passes the property
 * through binding.MakeDynamic to produce a runtime Value. Passing anything but an
 * ExternalVolumeControl throws InvalidCastException at the cast. The adapter has no setters. Event
 * wiring must be undone with unsubscribe on the same binding that subscribed.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ExternalVolumeControl
{
    /// <summary>
    /// Reads UniqueId afresh each time and wraps it as a Value.
    /// </summary>
    public static Value property_get_unique_id(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).UniqueId);
    }

    public static Value property_get_extension_publisher(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).ExtensionPublisher);
    }

    public static Value property_get_extension_display_name(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).ExtensionDisplayName);
    }

    public static Value property_get_display_name(Binding binding, object obj)
    {
        return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).DisplayName);
    }

    /// <summary>
    /// Creates an Action&lt;ExternalVolumeControl&gt; bound to this binding over
    /// Binding.Handler1(object), found among public and non-public instance methods, and adds it to
    /// Changed.
    /// </summary>
    public static void subscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).Changed +=
            (Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// Delegate equality is by target and method, so this rebuilt delegate matches and removes the
    /// one subscribe added for the same binding.
    /// </summary>
    public static void unsubscribe(Binding binding, object obj)
    {
        ((global::Zalsabex.Broker.Api.ExternalVolumeControl)obj).Changed -=
            (Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
