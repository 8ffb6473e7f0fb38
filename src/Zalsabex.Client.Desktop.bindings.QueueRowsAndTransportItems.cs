/*
 * Exposes queue rows, transport items, browser elements, channel media, audio-input media and
 * generic images to a script runtime through static adapter classes. Every member takes a
 * Zendazo.Runtime.Binding and the target as a plain object. Getters cast the object to its
 * concrete type, read one value (directly, or through a static helper that receives the object)
 * and wrap it with binding.MakeDynamic. Setters pass the incoming Value through
 * binding.CoerceValue and unbox the result before assigning it. Method entries return MethodBase
 * arrays found by reflection with exact parameter lists. subscribe and unsubscribe attach and
 * detach the binding's Handler1(object) method on each model's Changed event, and the handler
 * stays attached until unsubscribe is called with that same binding instance.
 */
using System;
using System.Reflection;

/// <summary>
/// Script adapter for the queue's list of QueueDisplayRow. Each member casts obj to the closed
/// generic ListDataSource type, so any other object throws InvalidCastException.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_QueueDisplayRow_l
{
    /// <summary>
    /// Nothing is cached here. Every script read goes back to property_count on the live list, so a
    /// script sees the count as of that read and depends on the Changed subscription below to learn
    /// when it moves.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>)obj).property_count);
    }
    /// <summary>
    /// Resolves to the same target as constmethod_index_of, so scripts calling either name reach
    /// the single overload of constmethod_index_of that takes a QueueDisplayRow. If that
    /// overload is missing, the array holds one null entry rather than throwing.
    /// </summary>
    public static MethodBase[] method_index_of()
    {
        return new MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>).GetMethod("constmethod_index_of", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.QueueDisplayRow) }, null) };
    }
    /// <summary>
    /// The lookup is by exact signature. Public|NonPublic|Instance admits instance methods of any
    /// access, and the Type array {QueueDisplayRow} admits only an overload with exactly that
    /// parameter type, so a method whose parameter is a base or derived type is not matched.
    /// </summary>
    public static MethodBase[] constmethod_index_of()
    {
        return new MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>).GetMethod("constmethod_index_of", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.QueueDisplayRow) }, null) };
    }
    /// <summary>
    /// The script's index Value is coerced to int and then unboxed through object, so the coerced
    /// result must be a boxed int exactly; a boxed long or double throws InvalidCastException. For
    /// example, a script index of 2 that coerces to int 2 calls subscript_get(2) on the list. This
    /// adapter does no range check of its own.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value index)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>)obj).subscript_get((int)(object)binding.CoerceValue(index, typeof(int))));
    }
    /// <summary>
    /// Builds a delegate whose target is binding and whose method is Binding.Handler1(object), cast
    /// to DataSourceChangedDelegate, and adds it to Changed. If no Handler1 with a single object
    /// parameter exists, GetMethod returns null and CreateDelegate throws ArgumentNullException, so
    /// the subscription fails with an exception instead of attaching nothing.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>)obj).Changed += (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// A new delegate is created here, yet -= still removes the one that subscribe added, because
    /// .NET delegates compare equal when their target and method match. Passing a different Binding
    /// instance removes nothing, and removing when nothing was added is a no-op.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.QueueDisplayRow>)obj).Changed -= (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Read-only adapter. None of these properties has a setter, and QueueDisplayRow has no change
/// subscription here.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_QueueDisplayRow
{
    /// <summary>
    /// Each script name maps one for one to a PascalCase member, e.g. real_index reads RealIndex.
    /// The value is read on every call and handed to MakeDynamic without conversion in this
    /// adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_real_index(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.QueueDisplayRow)obj).RealIndex);
    }
    /// <summary>
    /// skipped_count reads SkippedCount as is, with no change subscription for the row, so a script
    /// only sees a new value the next time it reads.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_skipped_count(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.QueueDisplayRow)obj).SkippedCount);
    }
    public static Zendazo.Runtime.Value property_get_expanded(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.QueueDisplayRow)obj).Expanded);
    }
    public static Zendazo.Runtime.Value property_get_qi_type(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.QueueDisplayRow)obj).QiType);
    }
}
/// <summary>
/// Carries only the change subscription for elements of the two-argument Browser over
/// TransportItem. This class exposes no properties or methods.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_TransportItem_c_System_Object_l
{
    /// <summary>
    /// Changed here is an Action&lt;ElementBase&gt;, while Handler1 takes object. CreateDelegate
    /// accepts this pairing because a reference-type delegate parameter may bind to a method
    /// parameter of a base type such as object.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element)obj).Changed += (System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal relies on delegate equality by target and method, so it must be called with the same
    /// binding that subscribed.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element)obj).Changed -= (System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// This is the only Browser-related adapter here with a writable property: a script can set
/// selected as well as read it.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_BrowserBase_p_ElementBase
{
    /// <summary>
    /// selected reads IsSelected, and data passes ObjectData to MakeDynamic as is, so the script
    /// receives whatever the element holds.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selected(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.BrowserBase.ElementBase)obj).IsSelected);
    }
    public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.BrowserBase.ElementBase)obj).ObjectData);
    }
    /// <summary>
    /// The script value is coerced to bool and then unboxed. If the coerced result is null,
    /// unboxing to bool throws NullReferenceException. If it is a boxed value of another type,
    /// unboxing throws InvalidCastException.
    /// </summary>
    public static void property_set_selected(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.BrowserBase.ElementBase)obj).IsSelected = (bool)(object)binding.CoerceValue(value, typeof(bool));
    }
    /// <summary>
    /// Subscribing twice with the same binding attaches Handler1 twice, so it runs twice per
    /// change. Each unsubscribe removes only one of those copies, the most recently added.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.BrowserBase.ElementBase)obj).Changed += (System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.BrowserBase.ElementBase)obj).Changed -= (System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.BrowserBase.ElementBase>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Adapter for the three-argument Browser whose element type is the Element above. It exposes focus
/// and items, the query methods, and list-level change notification through
/// DataSourceChangedDelegate rather than the per-element Action.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_TransportItem_c_System_Object_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_TransportItem_c_System_Object_l_l
{
    /// <summary>
    /// property_focus and property_items are read on each call with no null handling of their own,
    /// so whatever those members return passes straight to MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>)obj).property_focus);
    }
    public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>)obj).property_items);
    }
    /// <summary>
    /// Both get_all_items names resolve to constmethod_get_all_items. The empty Type array selects
    /// only its parameterless overload, so an overload that takes arguments is never returned here.
    /// </summary>
    public static MethodBase[] method_get_all_items()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {  }, null) };
    }
    public static MethodBase[] constmethod_get_all_items()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {  }, null) };
    }
    /// <summary>
    /// Unlike the paired lookups, this maps to method_get_selected_items, which takes an
    /// Action&lt;IList&lt;TransportItem&gt;&gt; parameter, so a script call must supply that
    /// callback. No constmethod_ variant is listed for it.
    /// </summary>
    public static MethodBase[] method_get_selected_items()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>).GetMethod("method_get_selected_items", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem>>) }, null) };
    }
    /// <summary>
    /// Follows the paired pattern: both get_selected_elements names resolve to the parameterless
    /// constmethod_get_selected_elements.
    /// </summary>
    public static MethodBase[] method_get_selected_elements()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {  }, null) };
    }
    public static MethodBase[] constmethod_get_selected_elements()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] {  }, null) };
    }
    /// <summary>
    /// The browser's Changed uses DataSourceChangedDelegate, the same delegate type as the queue
    /// list's event, so list-level changes reach Handler1 the same way they do for ListDataSource.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>)obj).Changed += (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.TransportItem, object>.Element>)obj).Changed -= (DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// The first four getters go through static helpers on brooexposure_BROKERTransportItem that take
/// the item as their argument. The last four read TransportItem members directly. No property can
/// be set from a script.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TransportItem
{
    /// <summary>
    /// seconds_played comes from the helper's property_get_seconds_played(item). Any derivation
    /// from the item happens in that helper, not in this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seconds_played(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTransportItem.property_get_seconds_played((Zalsabex.Broker.Api.TransportItem)obj));
    }
    public static Zendazo.Runtime.Value property_get_last_played(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTransportItem.property_get_last_played((Zalsabex.Broker.Api.TransportItem)obj));
    }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTransportItem.property_get_length_seconds((Zalsabex.Broker.Api.TransportItem)obj));
    }
    /// <summary>
    /// profile_id, like last_played and length_seconds above, is obtained by passing the cast item
    /// to the matching static helper.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_profile_id(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTransportItem.property_get_profile_id((Zalsabex.Broker.Api.TransportItem)obj));
    }
    /// <summary>
    /// tracks reads the Tracks member directly, and the value is handed to MakeDynamic as is.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tracks(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TransportItem)obj).Tracks);
    }
    public static Zendazo.Runtime.Value property_get_is_thumbs_up(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TransportItem)obj).IsThumbsUp);
    }
    public static Zendazo.Runtime.Value property_get_is_from_swim(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TransportItem)obj).IsFromSwim);
    }
    public static Zendazo.Runtime.Value property_get_is_current(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TransportItem)obj).IsCurrent);
    }
    /// <summary>
    /// Changed is an Action&lt;TransportItem&gt;, bound to Handler1(object) in the same way as the
    /// other Action-typed events in this file.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.TransportItem)obj).Changed += (System.Action<Zalsabex.Broker.Api.TransportItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TransportItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.TransportItem)obj).Changed -= (System.Action<Zalsabex.Broker.Api.TransportItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TransportItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Exposes a channel and its now-playing value, both read-only, together with Changed.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ChannelMedia
{
    /// <summary>
    /// now_playing and channel are read fresh on each call, and no setter exists for either one
    /// here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_now_playing(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelMedia)obj).NowPlaying);
    }
    public static Zendazo.Runtime.Value property_get_channel(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelMedia)obj).Channel);
    }
    /// <summary>
    /// The binding is notified through Action&lt;ChannelMedia&gt;. The same binding instance must
    /// be passed to unsubscribe for removal to take effect.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.ChannelMedia)obj).Changed += (System.Action<Zalsabex.Broker.Api.ChannelMedia>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ChannelMedia>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.ChannelMedia)obj).Changed -= (System.Action<Zalsabex.Broker.Api.ChannelMedia>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ChannelMedia>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// This is the only adapter in this file with a setter for every property it reads, eight in all,
/// and it has no change subscription of its own.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ChannelNowPlaying
{
    /// <summary>
    /// Getters read each member directly, and each matches a setter further down under the same
    /// script name.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_title(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).TrackTitle);
    }
    public static Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Track);
    }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Title);
    }
    public static Zendazo.Runtime.Value property_get_subtitle(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Subtitle);
    }
    public static Zendazo.Runtime.Value property_get_main_performer_name(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).MainPerformerName);
    }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).LengthSeconds);
    }
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Image);
    }
    public static Zendazo.Runtime.Value property_get_album_title(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ChannelNowPlaying)obj).AlbumTitle);
    }
    /// <summary>
    /// Each setter coerces the script Value to the property's declared type and then casts through
    /// object. For string properties, a null coerced result assigns null, and a result of any other
    /// type throws InvalidCastException.
    /// </summary>
    public static void property_set_track_title(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).TrackTitle = (string)(object)binding.CoerceValue(value, typeof(string));
    }
    /// <summary>
    /// Track takes a TrackLite. The coerced value must already be a TrackLite or null, because the
    /// cast through object performs no conversion.
    /// </summary>
    public static void property_set_track(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Track = (Zalsabex.Broker.Api.TrackLite)(object)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.TrackLite));
    }
    public static void property_set_title(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Title = (string)(object)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_subtitle(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Subtitle = (string)(object)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_main_performer_name(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).MainPerformerName = (string)(object)binding.CoerceValue(value, typeof(string));
    }
    /// <summary>
    /// LengthSeconds is a nullable int, so a null coerced result clears it and a boxed int such as
    /// 215 sets 215. A boxed long or double throws InvalidCastException on unboxing.
    /// </summary>
    public static void property_set_length_seconds(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).LengthSeconds = (System.Nullable<int>)(object)binding.CoerceValue(value, typeof(System.Nullable<int>));
    }
    /// <summary>
    /// Image takes an Image object and follows the same rule as Track: the coerced value must be of
    /// that type or null.
    /// </summary>
    public static void property_set_image(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).Image = (Zalsabex.Broker.Api.Image)(object)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Image));
    }
    public static void property_set_album_title(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.ChannelNowPlaying)obj).AlbumTitle = (string)(object)binding.CoerceValue(value, typeof(string));
    }
}
/// <summary>
/// A read-only view of an audio-input item, with text members OneLine1, TwoLine1–2 and ThreeLine1–3
/// plus length, image, icon and display name, and a Changed subscription.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AudioInputMedia
{
    /// <summary>
    /// Each text line is read independently. This adapter does not derive one line from another.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_two_line_2(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).TwoLine2);
    }
    public static Zendazo.Runtime.Value property_get_two_line_1(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).TwoLine1);
    }
    public static Zendazo.Runtime.Value property_get_three_line_3(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).ThreeLine3);
    }
    public static Zendazo.Runtime.Value property_get_three_line_2(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).ThreeLine2);
    }
    public static Zendazo.Runtime.Value property_get_three_line_1(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).ThreeLine1);
    }
    public static Zendazo.Runtime.Value property_get_one_line_1(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).OneLine1);
    }
    /// <summary>
    /// This length_seconds reads AudioInputMedia.LengthSeconds. It is separate from the members of
    /// the same script name in the TransportItem and ChannelNowPlaying adapters.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).LengthSeconds);
    }
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).Image);
    }
    public static Zendazo.Runtime.Value property_get_icon(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).Icon);
    }
    public static Zendazo.Runtime.Value property_get_display_name(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AudioInputMedia)obj).DisplayName);
    }
    /// <summary>
    /// Changed is an Action&lt;AudioInputMedia&gt;, bound to Handler1(object) in the same way as
    /// the other Action-typed events in this file.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.AudioInputMedia)obj).Changed += (System.Action<Zalsabex.Broker.Api.AudioInputMedia>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.AudioInputMedia>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        ((Zalsabex.Broker.Api.AudioInputMedia)obj).Changed -= (System.Action<Zalsabex.Broker.Api.AudioInputMedia>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.AudioInputMedia>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Lists method targets only. dailypicks_background and random resolve to static helpers on
/// brooexposure_GenericImages whose first parameter is the GenericImages instance, while get
/// resolves to GetObject on GenericImages itself.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GenericImages
{
    /// <summary>
    /// BindingFlags here use Static rather than Instance, because the helper receives the
    /// GenericImages as an explicit first argument. Whoever invokes the returned MethodBase passes
    /// the collection in that slot instead of as the target.
    /// </summary>
    public static MethodBase[] method_dailypicks_background()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImages).GetMethod("constmethod_dailypicks_background", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImages) }, null) };
    }
    public static MethodBase[] constmethod_dailypicks_background()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImages).GetMethod("constmethod_dailypicks_background", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImages) }, null) };
    }
    /// <summary>
    /// The Type array requires exactly (GenericImages, object). An overload whose second parameter
    /// is narrower than object is not found, and the array then holds a null entry.
    /// </summary>
    public static MethodBase[] method_random()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImages).GetMethod("constmethod_random", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImages), typeof(object) }, null) };
    }
    public static MethodBase[] constmethod_random()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImages).GetMethod("constmethod_random", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImages), typeof(object) }, null) };
    }
    /// <summary>
    /// get maps to the instance method GetObject(object) rather than to a helper, so it is invoked
    /// on the GenericImages object with one object argument.
    /// </summary>
    public static MethodBase[] method_get()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.GenericImages).GetMethod("GetObject", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null) };
    }
    public static MethodBase[] constmethod_get()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.GenericImages).GetMethod("GetObject", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null) };
    }
}
/// <summary>
/// All six getters call static helpers on brooexposure_GenericImage and pass the cast image. The
/// two spec methods also resolve to static helpers there.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GenericImage
{
    public static Zendazo.Runtime.Value property_get_format(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_format((Zalsabex.Client.Models.GenericImage)obj));
    }
    public static Zendazo.Runtime.Value property_get_is_generic(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_is_generic((Zalsabex.Client.Models.GenericImage)obj));
    }
    /// <summary>
    /// aspect_ratio comes from its own helper and is not computed from width and height in this
    /// adapter. A script needing those values reads them separately.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_aspect_ratio(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_aspect_ratio((Zalsabex.Client.Models.GenericImage)obj));
    }
    public static Zendazo.Runtime.Value property_get_height(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_height((Zalsabex.Client.Models.GenericImage)obj));
    }
    public static Zendazo.Runtime.Value property_get_width(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_width((Zalsabex.Client.Models.GenericImage)obj));
    }
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object obj)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_GenericImage.property_get_image((Zalsabex.Client.Models.GenericImage)obj));
    }
    /// <summary>
    /// get_spec_aspect matches a static helper taking (GenericImage, string, float, float, float)
    /// exactly. A helper whose numeric parameters were double would not match, and the array would
    /// hold null.
    /// </summary>
    public static MethodBase[] method_get_spec_aspect()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImage).GetMethod("method_get_spec_aspect", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImage), typeof(string), typeof(float), typeof(float), typeof(float) }, null) };
    }
    /// <summary>
    /// get_spec has the same shape without the string: (GenericImage, float, float, float). Unlike
    /// the paired lookups, neither spec method has a const-named twin here.
    /// </summary>
    public static MethodBase[] method_get_spec()
    {
        return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_GenericImage).GetMethod("method_get_spec", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Client.Models.GenericImage), typeof(float), typeof(float), typeof(float) }, null) };
    }
}
