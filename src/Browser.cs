/*
 * Lets the Zendazo binding layer reach one closed Browser type. Property getters wrap a member
 * value through Binding.MakeDynamic, and method lookups return reflected MethodBase arrays.
 * subscribe and unsubscribe attach or detach a Binding handler on the instance's Changed event, so
 * unsubscribe needs the same binding and instance that subscribe was given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using TrackBrowser = Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Client.Models.TrackFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Client.Models.TrackFocus>.Element>;

public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_TrackLite_c_Zalsabex_Client_Models_TrackFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_TrackLite_c_Zalsabex_Client_Models_TrackFocus_l_l
{
    /// <summary>
    /// NonPublic lets lookups find private instance members such as Binding.Handler1; static
    /// members are never matched.
    /// </summary>
    private const BindingFlags Lookup = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    public static Value property_get_focus(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackBrowser)instance).property_focus);
    }
    public static Value property_get_items(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackBrowser)instance).property_items);
    }

    /// <summary>
    /// This and constmethod_get_all_items both resolve the same parameterless
    /// constmethod_get_all_items member.
    /// </summary>
    public static MethodBase[] method_get_all_items()
    {
        return new MethodBase[] { typeof(TrackBrowser).GetMethod("constmethod_get_all_items", Lookup, null, Type.EmptyTypes, null) };
    }
    public static MethodBase[] constmethod_get_all_items()
    {
        return new MethodBase[] { typeof(TrackBrowser).GetMethod("constmethod_get_all_items", Lookup, null, Type.EmptyTypes, null) };
    }
    public static MethodBase[] method_get_selected_items()
    {
        return new MethodBase[] { typeof(TrackBrowser).GetMethod("method_get_selected_items", Lookup, null, new[] { typeof(Action<IList<TrackLite>>) }, null) };
    }
    public static MethodBase[] method_get_selected_elements()
    {
        return new MethodBase[] { typeof(TrackBrowser).GetMethod("constmethod_get_selected_elements", Lookup, null, Type.EmptyTypes, null) };
    }
    public static MethodBase[] constmethod_get_selected_elements()
    {
        return new MethodBase[] { typeof(TrackBrowser).GetMethod("constmethod_get_selected_elements", Lookup, null, Type.EmptyTypes, null) };
    }

    public static void subscribe(Binding binding, object instance)
    {
        // CreateDelegate binds Handler1 to this binding as its target; it throws if
        // Handler1(object) does not fit DataSourceChangedDelegate.
        MethodInfo handler = typeof(Binding).GetMethod("Handler1", Lookup, null, new[] { typeof(object) }, null);
        ((TrackBrowser)instance).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, handler);
    }
    public static void unsubscribe(Binding binding, object instance)
    {
        // A fresh delegate still removes the one that subscribe added, because delegate equality
        // compares target and method.
        MethodInfo handler = typeof(Binding).GetMethod("Handler1", Lookup, null, new[] { typeof(object) }, null);
        ((TrackBrowser)instance).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, handler);
    }
}
