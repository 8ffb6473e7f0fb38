/*
 * Lets the Binding read a BackgroundOperation and follow its changes. Four getters read the
 * object's own properties, while the two has_ flags come from static helpers on
 * brooexposure_BROKERBackgroundOperation that take the operation as their argument. subscribe
 * attaches a delegate for binding's Handler1 to the Changed event, and unsubscribe detaches it. A
 * caller should pair each subscribe with one unsubscribe on the same binding and object.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;

public static class TypeAdapter_Zalsabex_Broker_Api_BackgroundOperation
{

    /// <summary>
    /// This value does not come from a property of BrokerBackgroundOperation; the rule that
    /// produces it is in the exposure class. The same holds for has_completed_items below.
    /// </summary>
    public static Value property_get_has_total_items(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERBackgroundOperation.property_get_has_total_items((global::Zalsabex.Broker.Api.BackgroundOperation)data)); }

    public static Value property_get_has_completed_items(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERBackgroundOperation.property_get_has_completed_items((global::Zalsabex.Broker.Api.BackgroundOperation)data)); }

    public static Value property_get_total_items(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.BackgroundOperation)data).TotalItems); }

    public static Value property_get_key_name(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.BackgroundOperation)data).KeyName); }

    public static Value property_get_completed_items(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.BackgroundOperation)data).CompletedItems); }

    public static Value property_get_can_display_item_counts(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.BackgroundOperation)data).CanDisplayItemCounts); }

    /// <summary>
    /// Handler1 is found by reflection as an instance method of Binding that takes one object
    /// parameter. CreateDelegate binds it to binding and accepts it as
    /// Action&lt;BackgroundOperation&gt; because a reference-type argument converts to object. Each
    /// call adds one more handler, so subscribing twice runs Handler1 twice per change.
    /// </summary>
    public static void subscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.BackgroundOperation)data).Changed += (System.Action<global::Zalsabex.Broker.Api.BackgroundOperation>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.BackgroundOperation>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }

    /// <summary>
    /// A new delegate is built here, but event removal matches delegates by target and method. It
    /// therefore removes one handler that subscribe added for the same binding. If none was added,
    /// the event is left unchanged.
    /// </summary>
    public static void unsubscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.BackgroundOperation)data).Changed -= (System.Action<global::Zalsabex.Broker.Api.BackgroundOperation>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.BackgroundOperation>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }
}
