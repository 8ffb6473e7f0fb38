/*
 * Gives the Binding access to a ZalsabexApiSettingsButtonPressResult. layout and settings are read
 * through static helpers on brooexposure_BROKERZalsabexApiSettingsButtonPressResult and have no
 * setters. message, is_success and errors are read from and written to the object's own
 * properties. Setters convert incoming Values with CoerceValue to the property type before
 * assigning them.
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
/// Adapter for ZalsabexApiSettingsButtonPressResult. It matches the save result adapter and adds a
/// writable message.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZalsabexApiSettingsButtonPressResult
{

    /// <summary>
    /// The helper receives the cast result and decides what is returned; this adapter only wraps
    /// that value with MakeDynamic.
    /// </summary>
    public static Value property_get_layout(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERZalsabexApiSettingsButtonPressResult.property_get_layout((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data)); }

    public static Value property_get_settings(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERZalsabexApiSettingsButtonPressResult.property_get_settings((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data)); }

    public static Value property_get_message(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).Message); }

    public static Value property_get_is_success(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).IsSuccess); }

    public static Value property_get_errors(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).Errors); }

    /// <summary>
    /// The coerced value is cast to string. A result of another type throws InvalidCastException
    /// and leaves Message unchanged.
    /// </summary>
    public static void property_set_message(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).Message = (System.String)binding.CoerceValue(val, typeof(System.String)); }

    /// <summary>
    /// CoerceValue returns object, so this cast unboxes it. A null result throws
    /// NullReferenceException and a non-Boolean result throws InvalidCastException, in both cases
    /// before IsSuccess is assigned.
    /// </summary>
    public static void property_set_is_success(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).IsSuccess = (System.Boolean)binding.CoerceValue(val, typeof(System.Boolean)); }

    /// <summary>
    /// Errors is assigned whatever list CoerceValue returns for IList&lt;string&gt;. If that is
    /// null, Errors becomes null.
    /// </summary>
    public static void property_set_errors(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)data).Errors = (IList<System.String>)binding.CoerceValue(val, typeof(IList<System.String>)); }
}
