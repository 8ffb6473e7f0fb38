/*
 * Exposes an AudezePreset to a Zendazo Binding. One getter passes PresetKey to
 * Binding.MakeDynamic, and subscribe and unsubscribe attach or detach the binding's Handler1
 * method on the preset's Changed event.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_AudezePreset
{
    public static Value property_get_preset_key(Binding __Binding, object __this)
    {
        return __Binding.MakeDynamic(((Zalsabex.Broker.Api.AudezePreset)__this).PresetKey);
    }

    public static void subscribe(Binding __Binding, object __this)
    {
        ((Zalsabex.Broker.Api.AudezePreset)__this).Changed += (Action<Zalsabex.Broker.Api.AudezePreset>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AudezePreset>), __Binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

    /// <summary>
    /// A new delegate is built here instead of reusing subscribe's one. Removal still works because
    /// delegates compare equal on target and method.
    /// </summary>
    public static void unsubscribe(Binding __Binding, object __this)
    {
        ((Zalsabex.Broker.Api.AudezePreset)__this).Changed -= (Action<Zalsabex.Broker.Api.AudezePreset>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AudezePreset>), __Binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
