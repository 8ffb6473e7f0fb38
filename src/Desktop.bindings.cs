/*
 * Lets a Binding read from and listen to the model's browser objects without knowing their
 * concrete types. Each static class serves one concrete type: the generic Browser closed over
 * country, channel, tag, genre or history-play items, or TagBrowser or TrackBrowser. The binding
 * passes the target in as an untyped self. Property getters cast it and wrap one member with
 * binding.MakeDynamic, method getters return one-element MethodBase arrays found by reflection,
 * and subscribe and unsubscribe attach or detach the binding's Handler1 on the object's Changed
 * event. No class has fields, so every call repeats its cast and reflection lookup.
 */
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_CountryLite_c_Zalsabex_Client_Models_CountryFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_CountryLite_c_Zalsabex_Client_Models_CountryFocus_l_l
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_CountryLite_c_Zalsabex_Client_Models_CountryFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_CountryLite_c_Zalsabex_Client_Models_CountryFocus_l_l
{
    ////////
    /// Get properties
    public static Value property_get_focus(Binding binding, object self)
    {
        // Casts self to the exact closed Browser type this class serves, so any other object,
        // including a Browser with different type arguments, throws InvalidCastException before
        // MakeDynamic runs. A null self ends in NullReferenceException when the member is read.
        // The raw focus value is handed to the binding, which produces the runtime Value.
        return binding.MakeDynamic(((Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>)self).property_focus);
    }
    /// <summary>
    /// Uses the same cast as the focus getter. The items member is read at call time, so each call
    /// sees the browser's current items and not a value held by the adapter.
    /// </summary>
    public static Value property_get_items(Binding binding, object self)
    {
        return binding.MakeDynamic(((Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>)self).property_items);
    }

    ////////
    /// Get methods
    public static System.Reflection.MethodBase[] method_get_all_items()
    {
        // Exactly one slot, so result[0] is the only entry; callers always get an array, even
        // though a single member is resolved.
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Looks up constmethod_get_all_items, so this method and constmethod_get_all_items below
        // resolve the same instance member. The flags allow public and non-public instance
        // methods. The empty Type[] with a null binder asks for a parameterless overload. If none
        // exists, GetMethod returns null and result[0] holds that null.
        result[0] = typeof(Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Same name, flags and empty parameter list as method_get_all_items above, so both entry
        // points hand back the same parameterless member of this Browser type.
        result[0] = typeof(Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Only this lookup uses the method_ prefix and a parameter list. It passes a one-element
        // Type[] holding Action<IList<CountryLite>>, so it finds an overload whose single
        // parameter accepts that callback type. A parameterless member, or one taking
        // IList<CountryLite>, does not match.
        result[0] = typeof(Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<System.Collections.Generic.IList<CountryLite>>)}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Looks up constmethod_get_selected_elements with no parameters, the same lookup as the
        // method that follows. Selected elements therefore come from a parameterless member, while
        // selected items go through a callback parameter.
        result[0] = typeof(Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // No parameters and the same name as in method_get_selected_elements, so if the member is
        // renamed on Browser, both lookups return a null entry together.
        result[0] = typeof(Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }

    ////////
    /// Event subscriber
    public static void subscribe(Binding binding, object self)
    {
        ((Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>)self).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    /// <summary>
    /// Builds a new DataSourceChangedDelegate with the same target, the binding, and the same
    /// method, Binding.Handler1(object), that subscribe attached. .NET delegates compare equal by
    /// target and method, so -= matches the earlier handler even though this instance is new. Pass
    /// the same binding instance used with subscribe, because a different binding gives a delegate
    /// with a different target. If Handler1 with one object parameter is missing, GetMethod yields
    /// null and CreateDelegate throws.
    /// </summary>
    public static void unsubscribe(Binding binding, object self)
    {
        ((Browser<CountryLite, CountryFocus, global::Zalsabex.Client.Models.Browser<CountryLite, CountryFocus>.Element>)self).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_Channel_c_Zalsabex_Client_Models_ChannelFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_Channel_c_Zalsabex_Client_Models_ChannelFocus_l_l
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_Channel_c_Zalsabex_Client_Models_ChannelFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_Channel_c_Zalsabex_Client_Models_ChannelFocus_l_l
{
    ////////
    /// Get properties
    public static Value property_get_focus(Binding binding, object self)
    {
        // Channel items with ChannelFocus use the same read path as the country adapter, and only
        // the cast target differs. A change to how focus is exposed has to be repeated in each
        // Browser adapter class here.
        return binding.MakeDynamic(((Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>)self).property_focus);
    }
    public static Value property_get_items(Binding binding, object self)
    {
        // Reads property_items through the cast object on every call. Nothing in this class stores
        // the object or the result between calls.
        return binding.MakeDynamic(((Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>)self).property_items);
    }

    ////////
    /// Get methods
    public static System.Reflection.MethodBase[] method_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Each call builds a new array and runs GetMethod again, with nothing cached. The name is
        // constmethod_get_all_items, the same as in the next method.
        result[0] = typeof(Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // The Type[] is empty, so a constmethod_get_all_items overload that takes arguments is
        // ignored by this lookup.
        result[0] = typeof(Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // The callback type Action<IList<Channel>> follows this class's item type. Changing the
        // Browser's item type means changing this Type[] as well, or the lookup finds nothing and
        // result[0] is null.
        result[0] = typeof(Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<System.Collections.Generic.IList<Channel>>)}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Resolves the parameterless constmethod_get_selected_elements, the same member as the
        // method below.
        result[0] = typeof(Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // BindingFlags.Instance without Static means a static member of that name would not be
        // returned here.
        result[0] = typeof(Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }

    ////////
    /// Event subscriber
    public static void subscribe(Binding binding, object self)
    {
        ((Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>)self).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    /// <summary>
    /// While subscribed, the delegate stored in Changed references the binding as its target, which
    /// keeps the binding reachable from the browser. This call clears that reference when it is
    /// made with the same binding and browser pair used in subscribe.
    /// </summary>
    public static void unsubscribe(Binding binding, object self)
    {
        ((Browser<Channel, ChannelFocus, global::Zalsabex.Client.Models.Browser<Channel, ChannelFocus>.Element>)self).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_TagBrowser
public static class TypeAdapter_Zalsabex_Client_Models_TagBrowser
{
    ////////
    /// Get properties
    public static Value property_get_selection_tags(Binding binding, object self)
    {
        // Casts to TagBrowser, not to a closed Browser type, and exposes only selection_tags. It
        // goes through MakeDynamic like the other getters. A self of another type throws
        // InvalidCastException.
        return binding.MakeDynamic(((TagBrowser)self).property_selection_tags);
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_Tag_c_Zalsabex_Client_Models_TagFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_Tag_c_Zalsabex_Client_Models_TagFocus_l_l
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_Tag_c_Zalsabex_Client_Models_TagFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_Tag_c_Zalsabex_Client_Models_TagFocus_l_l
{
    ////////
    /// Get properties
    public static Value property_get_focus(Binding binding, object self)
    {
        // Tag items with TagFocus: casts to Browser<Tag, TagFocus, Element>, where Element is the
        // nested type of the two-argument Browser<Tag, TagFocus>. A TagBrowser instance passed
        // here reaches property_focus only if it converts to this exact closed type.
        return binding.MakeDynamic(((Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>)self).property_focus);
    }
    public static Value property_get_items(Binding binding, object self)
    {
        // Hands the items member to the binding unchanged. Any conversion of the collection
        // happens inside MakeDynamic, not in this adapter.
        return binding.MakeDynamic(((Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>)self).property_items);
    }

    ////////
    /// Get methods
    public static System.Reflection.MethodBase[] method_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Same lookup name as the next method, constmethod_get_all_items, with an empty parameter
        // list.
        result[0] = typeof(Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Public and NonPublic are both set, so the member is found whether Browser declares it
        // public or not.
        result[0] = typeof(Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // The callback parameter type is Action<IList<Tag>>. The lookup targets the three-argument
        // Browser type, so the member must be declared on or inherited by that type.
        result[0] = typeof(Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<System.Collections.Generic.IList<Tag>>)}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Names constmethod_get_selected_elements with no parameters, so this entry and the next
        // return the same member.
        result[0] = typeof(Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // A null result[0] here means Browser<Tag, TagFocus, Element> has no parameterless
        // instance method of that name.
        result[0] = typeof(Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }

    ////////
    /// Event subscriber
    public static void subscribe(Binding binding, object self)
    {
        ((Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>)self).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    /// <summary>
    /// Removes the handler that subscribe added for this binding. Delegate equality by target and
    /// method lets the newly built delegate match the stored one.
    /// </summary>
    public static void unsubscribe(Binding binding, object self)
    {
        ((Browser<Tag, TagFocus, global::Zalsabex.Client.Models.Browser<Tag, TagFocus>.Element>)self).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_GenreLite_c_Zalsabex_Client_Models_GenreFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_GenreLite_c_Zalsabex_Client_Models_GenreFocus_l_l
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_GenreLite_c_Zalsabex_Client_Models_GenreFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_GenreLite_c_Zalsabex_Client_Models_GenreFocus_l_l
{
    ////////
    /// Get properties
    public static Value property_get_focus(Binding binding, object self)
    {
        // Genre items with GenreFocus: the cast target must match the runtime type's type
        // arguments exactly, so a Browser over a different genre type does not pass this cast.
        return binding.MakeDynamic(((Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>)self).property_focus);
    }
    public static Value property_get_items(Binding binding, object self)
    {
        // The items member is read on every call, so bound views see the browser's current items.
        return binding.MakeDynamic(((Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>)self).property_items);
    }

    ////////
    /// Get methods
    public static System.Reflection.MethodBase[] method_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Resolves constmethod_get_all_items, the parameterless member also returned by the next
        // method.
        result[0] = typeof(Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // The null binder means the runtime's default binder chooses among overloads that take no
        // arguments.
        result[0] = typeof(Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Matches an overload taking Action<IList<GenreLite>>. A Browser over another item type
        // needs its own lookup, which is why each adapter class repeats this one.
        result[0] = typeof(Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<System.Collections.Generic.IList<GenreLite>>)}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Parameterless constmethod_get_selected_elements, the same as in
        // constmethod_get_selected_elements below.
        result[0] = typeof(Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Each call allocates a new one-element array, and the MethodBase inside is found anew.
        result[0] = typeof(Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }

    ////////
    /// Event subscriber
    public static void subscribe(Binding binding, object self)
    {
        ((Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>)self).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    /// <summary>
    /// Needs the same binding used when subscribing, because the delegate's target must match for
    /// the -= to find the stored handler.
    /// </summary>
    public static void unsubscribe(Binding binding, object self)
    {
        ((Browser<GenreLite, GenreFocus, global::Zalsabex.Client.Models.Browser<GenreLite, GenreFocus>.Element>)self).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_HistoryPlay_c_Zalsabex_Client_Models_HistoryFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_HistoryPlay_c_Zalsabex_Client_Models_HistoryFocus_l_l
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_HistoryPlay_c_Zalsabex_Client_Models_HistoryFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_HistoryPlay_c_Zalsabex_Client_Models_HistoryFocus_l_l
{
    ////////
    /// Get properties
    public static Value property_get_focus(Binding binding, object self)
    {
        // History plays with HistoryFocus: the browser is cast to Browser<HistoryPlay,
        // HistoryFocus, Element>, and only its focus member is read.
        return binding.MakeDynamic(((Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>)self).property_focus);
    }
    public static Value property_get_items(Binding binding, object self)
    {
        // Passes the current items member to MakeDynamic without copying or filtering it in this
        // adapter.
        return binding.MakeDynamic(((Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>)self).property_items);
    }

    ////////
    /// Get methods
    public static System.Reflection.MethodBase[] method_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Looks up constmethod_get_all_items, the same member the next method returns.
        result[0] = typeof(Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // An empty Type[] restricts the match to overloads without parameters.
        result[0] = typeof(Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_items()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Only an overload accepting Action<IList<HistoryPlay>> as its single argument is found.
        // Otherwise result[0] is null.
        result[0] = typeof(Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<System.Collections.Generic.IList<HistoryPlay>>)}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] method_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // Both this method and the next resolve the parameterless
        // constmethod_get_selected_elements.
        result[0] = typeof(Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements()
    {
        System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
        // The one-element array always has length 1, whether or not the lookup succeeded.
        result[0] = typeof(Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null);
        return result;
    }

    ////////
    /// Event subscriber
    public static void subscribe(Binding binding, object self)
    {
        ((Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>)self).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
    /// <summary>
    /// Detaches Handler1 for this binding. The new delegate equals the one subscribe added because
    /// its target and method are the same.
    /// </summary>
    public static void unsubscribe(Binding binding, object self)
    {
        ((Browser<HistoryPlay, HistoryFocus, global::Zalsabex.Client.Models.Browser<HistoryPlay, HistoryFocus>.Element>)self).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }
}
#endregion

////////////////////////////////////////////////////////
#region TypeAdapter_Zalsabex_Client_Models_TrackBrowser
public static class TypeAdapter_Zalsabex_Client_Models_TrackBrowser
{
    ////////
    /// Get properties
    public static Value property_get_stats(Binding binding, object self)
    {
        // Casts to TrackBrowser and exposes only its stats member through MakeDynamic. A self of
        // any other type throws InvalidCastException, and a null self throws
        // NullReferenceException.
        return binding.MakeDynamic(((TrackBrowser)self).property_stats);
    }
}
#endregion
