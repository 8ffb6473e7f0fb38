/*
 * Exposes a ZalsabexApiExtension to the Binding. Twenty getters read its identity, service lists,
 * status, and pairing and authorization flags through MakeDynamic. There are no setters, so the
 * binding can only observe these values. The four method_ members each return a one-element
 * MethodBase array located by reflection on brooexposure_BROKERExtension; each helper found there
 * is static and takes the extension as its first argument, followed by callbacks. subscribe and
 * unsubscribe add and remove a Handler1 delegate on Changed, so binding's Handler1 runs each time
 * Changed is raised.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net;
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
/// Adapter for ZalsabexApiExtension. It covers status, service lists and pairing and authorization
/// state, and exposes four operations implemented in the exposure class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZalsabexApiExtension
{

    /// <summary>
    /// Each getter casts data to ZalsabexApiExtension and hands the property value, whatever its
    /// type, to MakeDynamic without conversion. A non-matching object throws InvalidCastException.
    /// </summary>
    public static Value property_get_website(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Website); }

    /// <summary>
    /// The service-list getters read separate properties: unauthorized, required, provided,
    /// optional and missing. This adapter does not derive any list from another.
    /// </summary>
    public static Value property_get_unauthorized_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).UnauthorizedServices); }

    public static Value property_get_token(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Token); }

    public static Value property_get_supports_settings(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).SupportsSettings); }

    public static Value property_get_status_message(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).StatusMessage); }

    public static Value property_get_status_is_error(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).StatusIsError); }

    public static Value property_get_required_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).RequiredServices); }

    public static Value property_get_publisher(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Publisher); }

    public static Value property_get_provided_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).ProvidedServices); }

    public static Value property_get_optional_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).OptionalServices); }

    /// <summary>
    /// needs_pairing and needs_authorization are read independently; nothing here ties them to the
    /// pair or authorize operations below.
    /// </summary>
    public static Value property_get_needs_pairing(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).NeedsPairing); }

    public static Value property_get_needs_authorization(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).NeedsAuthorization); }

    public static Value property_get_missing_services(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).MissingServices); }

    public static Value property_get_is_incompatible(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).IsIncompatible); }

    public static Value property_get_is_enabled(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).IsEnabled); }

    public static Value property_get_ip_address(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).IPAddress); }

    public static Value property_get_extension_id(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).ExtensionId); }

    public static Value property_get_email(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Email); }

    public static Value property_get_display_version(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).DisplayVersion); }

    public static Value property_get_display_name(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).DisplayName); }

    /// <summary>
    /// get_settings takes a success callback that receives BrooZalsabexApiSettings and a plain
    /// Action with no arguments as a second callback.
    /// </summary>
    public static MethodBase[] method_get_settings()
    {
            // One slot is filled by a single lookup, so the caller always gets a one-element array
            // even when the lookup fails.
            var methods = new MethodBase[1];

            // The lookup's Type array lists the extension, an Action<BrooZalsabexApiSettings> and
            // a parameterless Action, in that order. A helper with any other parameter list is not
            // matched, and the element stays null.
            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERExtension).GetMethod("method_get_settings", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ZalsabexApiExtension),typeof(global::System.Action<global::Zalsabex.Client.BrooZalsabexApiSettings>),typeof(global::System.Action) }, null);

            return methods;
    }

    public static MethodBase[] method_deauthorize()
    {
            var methods = new MethodBase[1];

            // This is looked up in brooexposure_BROKERExtension. The authorization adapter's
            // deauthorize uses brooexposure_BROKERZalsabexApiAuthorization instead.
            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERExtension).GetMethod("method_deauthorize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ZalsabexApiExtension),typeof(global::System.Action<System.String>) }, null);

            return methods;
    }

    public static MethodBase[] method_pair()
    {
            var methods = new MethodBase[1];

            // pair has the same parameter list as deauthorize and authorize: the extension
            // followed by one Action<string>. GetMethod tells the three apart only by name.
            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERExtension).GetMethod("method_pair", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ZalsabexApiExtension),typeof(global::System.Action<System.String>) }, null);

            return methods;
    }

    public static MethodBase[] method_authorize()
    {
            var methods = new MethodBase[1];

            // Non-public helpers are also found because the NonPublic flag is combined with Static
            // and Public.
            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERExtension).GetMethod("method_authorize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ZalsabexApiExtension),typeof(global::System.Action<System.String>) }, null);

            return methods;
    }

    /// <summary>
    /// The delegate targets binding, so Handler1 runs on that instance with the extension passed as
    /// its object argument.
    /// </summary>
    public static void subscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Changed += (System.Action<global::Zalsabex.Broker.Api.ZalsabexApiExtension>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZalsabexApiExtension>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }

    /// <summary>
    /// Because delegate equality compares target and method, this newly created delegate removes
    /// one earlier subscription for the same binding.
    /// </summary>
    public static void unsubscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ZalsabexApiExtension)data).Changed -= (System.Action<global::Zalsabex.Broker.Api.ZalsabexApiExtension>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZalsabexApiExtension>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }
}
