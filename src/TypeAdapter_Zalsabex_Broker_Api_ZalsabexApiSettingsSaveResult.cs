/*
 * Gives the Binding access to a ZalsabexApiSettingsSaveResult with the same getters and setters as
 * the button-press adapter, minus the message. Getters wrap values with MakeDynamic, and setters
 * coerce incoming Values to the target type, then cast and assign them.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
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
/// Adapter for ZalsabexApiSettingsSaveResult. The layout and settings values come from exposure
/// helpers, while is_success and errors are writable.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZalsabexApiSettingsSaveResult
{

    /// <summary>
    /// Reads go through brooexposure_BROKERZalsabexApiSettingsSaveResult, a different helper class
    /// from the one the button-press adapter uses.
    /// </summary>
    public static Value property_get_layout(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERZalsabexApiSettingsSaveResult.property_get_layout((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data)); }

    public static Value property_get_settings(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERZalsabexApiSettingsSaveResult.property_get_settings((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data)); }

    public static Value property_get_is_success(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data).IsSuccess); }

    public static Value property_get_errors(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data).Errors); }

    /// <summary>
    /// This is an unboxing cast: CoerceValue must return a boxed Boolean, or the cast throws and
    /// IsSuccess keeps its old value.
    /// </summary>
    public static void property_set_is_success(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data).IsSuccess = (System.Boolean)binding.CoerceValue(val, typeof(System.Boolean)); }

    /// <summary>
    /// The IList&lt;string&gt; from CoerceValue is assigned as returned, with no copy made in this
    /// adapter.
    /// </summary>
    public static void property_set_errors(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)data).Errors = (IList<System.String>)binding.CoerceValue(val, typeof(IList<System.String>)); }
}
