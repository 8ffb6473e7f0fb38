/*
 * Connects the client bridge object to the script binding through one readable member, one
 * writable handler, three reflected methods and subscription to its Changed event. The method_ and
 * constmethod_ variants of dial_is_set both look up the same constmethod_ target, and so do the
 * two variants of bringup_idle_ms. Scripts therefore reach one implementation under either name.
 * unsubscribe removes only a handler that an earlier subscribe added for the same binding and
 * instance.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_DropsClientBridge
{
    public static Value property_get_create_intent_seq (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.DropsClientBridge)(arg__)).property_create_intent_seq);
    }

    /// <summary>
    /// The script value is coerced to a parameterless System.Action before it replaces the bridge's
    /// dismiss handler.
    /// </summary>
    public static void property_set_dismiss_handler (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Client.DropsClientBridge)(arg__)).property_dismiss_handler = (System.Action)(binding.CoerceValue (arg_, typeof (System.Action)));
    }

    /// <summary>
    /// Resolves to constmethod_dial_is_set taking one string, which is the same lookup that
    /// constmethod_dial_is_set performs.
    /// </summary>
    public static MethodBase[] method_dial_is_set ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.DropsClientBridge).GetMethod ("constmethod_dial_is_set", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string) }, null) };
    }

    public static MethodBase[] constmethod_dial_is_set ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.DropsClientBridge).GetMethod ("constmethod_dial_is_set", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string) }, null) };
    }

    public static MethodBase[] method_bringup_idle_ms ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.DropsClientBridge).GetMethod ("constmethod_bringup_idle_ms", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { }, null) };
    }

    public static MethodBase[] constmethod_bringup_idle_ms ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.DropsClientBridge).GetMethod ("constmethod_bringup_idle_ms", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { }, null) };
    }

    public static MethodBase[] method_reset_memory ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.DropsClientBridge).GetMethod ("method_reset_memory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { }, null) };
    }

    /// <summary>
    /// The delegate wraps Binding.Handler1, which takes an object. CreateDelegate accepts it as
    /// Action&lt;DropsClientBridge&gt; because the bridge argument converts to object, so each
    /// Changed raise calls Handler1 on this binding with the bridge.
    /// </summary>
    public static void subscribe (Binding binding, object arg__)
    {
        ((Zalsabex.Client.DropsClientBridge)(arg__)).Changed += (System.Action<Zalsabex.Client.DropsClientBridge>)(System.Delegate.CreateDelegate (typeof (System.Action<Zalsabex.Client.DropsClientBridge>), binding, typeof (Zendazo.Runtime.Binding).GetMethod ("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (object) }, null)));
    }

    /// <summary>
    /// Removal works because a newly created delegate with the same target binding and method
    /// compares equal to the one that subscribe added. With a different binding, nothing is
    /// removed.
    /// </summary>
    public static void unsubscribe (Binding binding, object arg__)
    {
        ((Zalsabex.Client.DropsClientBridge)(arg__)).Changed -= (System.Action<Zalsabex.Client.DropsClientBridge>)(System.Delegate.CreateDelegate (typeof (System.Action<Zalsabex.Client.DropsClientBridge>), binding, typeof (Zendazo.Runtime.Binding).GetMethod ("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (object) }, null)));
    }
}
