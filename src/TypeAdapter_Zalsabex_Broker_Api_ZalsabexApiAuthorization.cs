/*
 * Exposes a ZalsabexApiAuthorization to the Binding in three ways. Descriptive and connection
 * properties are read through MakeDynamic, one operation is resolved by reflection, and the
 * Changed event is forwarded to binding's Handler1. method_deauthorize finds a static helper on
 * brooexposure_BROKERZalsabexApiAuthorization that takes the authorization and a string callback,
 * so the work runs in that helper rather than on the object. To drop the handler, a subscribe must
 * be matched by an unsubscribe with the same binding.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
using System.Reflection;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;
using Zendazo.Runtime;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;

/// <summary>
/// Adapter for ZalsabexApiAuthorization. It is read-only apart from the deauthorize operation and
/// change notifications.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZalsabexApiAuthorization
{

    /// <summary>
    /// All ten getters cast data to ZalsabexApiAuthorization, so any other object throws
    /// InvalidCastException before MakeDynamic runs.
    /// </summary>
    public static Value property_get_website(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Website); }

    public static Value property_get_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Services); }

    public static Value property_get_publisher(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Publisher); }

    public static Value property_get_last_ip_address(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).LastIPAddress); }

    /// <summary>
    /// LastConnected is passed to MakeDynamic with its own type; no formatting or conversion
    /// happens in this adapter.
    /// </summary>
    public static Value property_get_last_connected(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).LastConnected); }

    public static Value property_get_extension_id(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).ExtensionId); }

    public static Value property_get_extension(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Extension); }

    public static Value property_get_email(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Email); }

    public static Value property_get_display_version(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).DisplayVersion); }

    public static Value property_get_display_name(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).DisplayName); }

    /// <summary>
    /// The array has exactly one slot, filled by a single GetMethod lookup. If the helper's
    /// signature differs from the listed types, the lookup returns null rather than throwing.
    /// </summary>
    public static MethodBase[] method_deauthorize()
    {
            var methods = new MethodBase[1];

            // The parameter types must match in order: the authorization first, then
            // Action<string>. Both public and non-public static helpers are searched.
            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERZalsabexApiAuthorization).GetMethod("method_deauthorize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ZalsabexApiAuthorization),typeof(global::System.Action<System.String>) }, null);

            return methods;
    }

    /// <summary>
    /// Handler1 is looked up on Binding with one object parameter, and CreateDelegate binds it to
    /// this binding instance. It can serve as Action&lt;ZalsabexApiAuthorization&gt; because that
    /// argument is a reference type.
    /// </summary>
    public static void subscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Changed += (System.Action<global::Zalsabex.Broker.Api.ZalsabexApiAuthorization>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZalsabexApiAuthorization>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }

    /// <summary>
    /// Unsubscribing a binding that was never subscribed leaves the event unchanged. Unsubscribing
    /// once after two subscribes removes only one handler.
    /// </summary>
    public static void unsubscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ZalsabexApiAuthorization)data).Changed -= (System.Action<global::Zalsabex.Broker.Api.ZalsabexApiAuthorization>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZalsabexApiAuthorization>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }
}
