/*
 * Exposes a Browser over AlbumLite items and AlbumFocus focus to the Zendazo binding runtime
 * through static entry points that receive the target as a plain object. Getters wrap properties
 * with MakeDynamic, method entries return reflection handles for the runtime to invoke, and
 * subscribe and unsubscribe connect Changed to the binding's Handler1. Each entry casts first, so
 * a different object type throws InvalidCastException.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_AlbumLite_c_Zalsabex_Client_Models_AlbumFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_AlbumLite_c_Zalsabex_Client_Models_AlbumFocus_l_l
{
    /// <summary>
    /// The cast names the full closed generic type, so only a Browser built with exactly these
    /// three type arguments is accepted, and the value is wrapped by the Binding that made the
    /// call.
    /// </summary>
    public static Value property_get_focus(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>)e).property_focus);
    }
    public static Value property_get_items(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>)e).property_items);
    }
    /// <summary>
    /// Returns a one-element array. The lookup includes non-public instance methods, and the empty
    /// Type array matches only a parameterless overload. Type.GetMethod yields null when nothing
    /// matches, and that null goes into the array. This entry and the next resolve the same name.
    /// </summary>
    public static MethodBase[] method_get_all_items() { return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    public static MethodBase[] constmethod_get_all_items() { return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    /// <summary>
    /// The Type array selects the overload whose single parameter is an Action taking an IList of
    /// AlbumLite, so the runtime must pass such a callback when invoking it.
    /// </summary>
    public static MethodBase[] method_get_selected_items() { return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod("method_get_selected_items", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Action<IList<Zalsabex.Broker.Api.AlbumLite>>), }, null), }; }
    /// <summary>
    /// Like the all-items pair, this entry and the next look up the same parameterless name.
    /// </summary>
    public static MethodBase[] method_get_selected_elements() { return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    public static MethodBase[] constmethod_get_selected_elements() { return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    /// <summary>
    /// Binds Handler1, the overload taking one object, to this Binding instance and adds it to
    /// Changed; each call adds another copy, so the handler runs once per subscription.
    /// </summary>
    public static void subscribe(Binding state, object e)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>)e).Changed+= (DataSourceChangedDelegate)(Delegate.CreateDelegate(typeof(DataSourceChangedDelegate),state,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public,null,new Type[]{typeof(object)},null)));
    }
    /// <summary>
    /// A freshly built delegate with the same target and method compares equal, so this removes one
    /// handler that subscribe added for this Binding, and does nothing when none is attached.
    /// </summary>
    public static void unsubscribe(Binding state, object e)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus,Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Client.Models.AlbumFocus>.Element>)e).Changed-= (DataSourceChangedDelegate)(Delegate.CreateDelegate(typeof(DataSourceChangedDelegate),state,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public,null,new Type[]{typeof(object)},null)));
    }
}
