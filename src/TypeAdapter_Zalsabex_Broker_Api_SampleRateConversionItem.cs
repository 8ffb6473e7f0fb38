/*
 * Connects a broker SampleRateConversionItem to the Zendazo runtime in three ways. Getters cast
 * the item and wrap one property with MakeDynamic. Set methods return, by reflection, the matching
 * static setter on Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem for the
 * runtime to call. Subscribe and unsubscribe attach and detach the binding's Handler1 on the
 * item's Changed event. Each subscribe adds a handler, so two subscribes make Handler1 run twice
 * per change until unsubscribe has run twice. Delegates built from the same target and method
 * compare equal, which is what lets unsubscribe remove one.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

/// <summary>
/// Adapts SampleRateConversionItem; the Supports* getters pair with the Supported* lists and
/// current values, and all casts throw InvalidCastException if the target is another type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SampleRateConversionItem
{

public static Value property_get_supports_src_filter_type(Zendazo.Runtime.Binding scope, object _this)
{
// With no (object) cast here, overload resolution picks MakeDynamic by the property's static type.
// A null _this passes the cast and throws NullReferenceException on the property read.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsSRCFilterType);
}

public static Value property_get_supports_sample_rate_conversion_rules(Zendazo.Runtime.Binding scope, object _this)
{
// This flag is read on its own; the getter does not look at the rule collection returned by
// property_get_sample_rate_conversion_rules.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsSampleRateConversionRules);
}

public static Value property_get_supports_sample_rate_conversion_mode(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsSampleRateConversionMode);
}

public static Value property_get_supports_parallel_dsd_modulator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsParallelDSDModulator);
}

public static Value property_get_supports_dsd_to_pcm_gain(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsDsdToPcmGain);
}

public static Value property_get_supports_dsd_to_pcm_filter(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsDsdToPcmFilter);
}

public static Value property_get_supports_dsd_output_rate(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsDsdOutputRate);
}

public static Value property_get_supports_dsd_output_gain_adjustment_db(Zendazo.Runtime.Binding scope, object _this)
{
// Each Supports getter reads only its flag and never consults the matching Supported list or
// current value, so any agreement between them comes from the model.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsDsdOutputGainAdjustmentDb);
}

public static Value property_get_supports_dsd_modulator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsDSDModulator);
}

public static Value property_get_supports_allow_dsd_processing(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportsAllowDSDProcessing);
}

/// <summary>
/// Exposes the allowed values as the model holds them; the runtime wraps whatever MakeDynamic
/// returns, including null.
/// </summary>
public static Value property_get_supported_src_filter_type(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedSRCFilterType);
}

public static Value property_get_supported_sample_rate_conversion_modes(Zendazo.Runtime.Binding scope, object _this)
{
// Lists are wrapped whole: MakeDynamic gets the collection object itself, with no copy made here.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedSampleRateConversionModes);
}

public static Value property_get_supported_dsd_to_pcm_filter_values(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedDsdToPcmFilterValues);
}

public static Value property_get_supported_dsd_output_rates(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedDsdOutputRates);
}

public static Value property_get_supported_dsd_output_gain_adjustment_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedDsdOutputGainAdjustmentDb);
}

public static Value property_get_supported_dsd_modulator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SupportedDSDModulator);
}

public static Value property_get_src_filter_type(Zendazo.Runtime.Binding scope, object _this)
{
// Current values are read with no check against the Supported lists, so a value outside them is
// returned as is.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SRCFilterType);
}

/// <summary>
/// Passes the rule collection as is; each rule is adapted separately by the
/// SampleRateConversionRule adapter.
/// </summary>
public static Value property_get_sample_rate_conversion_rules(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SampleRateConversionRules);
}

public static Value property_get_sample_rate_conversion_mode(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).SampleRateConversionMode);
}

public static Value property_get_parallel_dsd_modulator(Zendazo.Runtime.Binding scope, object _this)
{
// This returns the current parallel modulator value; changing it goes through
// method_set_parallel_dsd_modulator.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).ParallelDSDModulator);
}

public static Value property_get_dsd_to_pcm_gain(Zendazo.Runtime.Binding scope, object _this)
{
// Gains are exposed in whatever unit the model property holds; nothing is converted here.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).DsdToPcmGain);
}

public static Value property_get_dsd_to_pcm_filter(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).DsdToPcmFilter);
}

public static Value property_get_dsd_output_rate(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).DsdOutputRate);
}

public static Value property_get_dsd_output_gain_adjustment_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).DsdOutputGainAdjustmentDb);
}

public static Value property_get_dsd_modulator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).DSDModulator);
}

public static Value property_get_allow_dsd_processing(Zendazo.Runtime.Binding scope, object _this)
{
// Like every getter, this reads the model's current value on every call, so no result is kept
// between reads.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionItem) _this).AllowDSDProcessing);
}
/// <summary>
/// Each setter lookup names the model's value type: Double for gains, String for filter, mode and
/// modulator choices, Int32 for output rate and Boolean for flags; a change there needs the
/// matching typeof here.
/// </summary>
public static System.Reflection.MethodBase[] method_set_dsd_to_pcm_gain() { 
// Each call runs a fresh GetMethod lookup and returns a new one-element array; nothing is cached.
// The Public, NonPublic and Static flags let a private static setter match. The parameter list of
// item, value and Action<string> must line up, or GetMethod returns null and the array holds a
// null entry.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_dsd_to_pcm_gain", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.Double), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_dsd_to_pcm_filter() { 
// The method name looked up is the same string as this adapter method's own name, so renaming one
// side means renaming the other.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_dsd_to_pcm_filter", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.String), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_dsd_output_gain_adjustment_db() { 
// The first parameter is the broker item itself, so the client-side setter receives the item being
// edited rather than a model instance.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_dsd_output_gain_adjustment_db", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.Double), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_dsd_output_rate() { 
// The output rate is passed as Int32, unlike the string-valued choices around it.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_dsd_output_rate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.Int32), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_sample_rate_conversion_mode() { 
// The mode and filter-type setters share this String signature, so the name string alone decides
// which one is found.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_sample_rate_conversion_mode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.String), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_src_filter_type() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_src_filter_type", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.String), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_dsd_modulator() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_dsd_modulator", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.String), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_parallel_dsd_modulator() { 
// Every lookup ends with the same Action<string> parameter, so all eight setters share one calling
// shape apart from the value type.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_parallel_dsd_modulator", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.Boolean), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_allow_dsd_processing() { 
// Each lookup is independent, so a missing method affects only its own entry.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionItem).GetMethod("method_set_allow_dsd_processing", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionItem), typeof (System.Boolean), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// Handler1 is found by its single object parameter, yet bound to an Action of this item type;
/// CreateDelegate accepts this because the item is a reference type.
/// </summary>
public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.SampleRateConversionItem) _this).Changed += (Action<Zalsabex.Broker.Api.SampleRateConversionItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SampleRateConversionItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Must rebuild the same delegate as subscribe, otherwise -= removes nothing and the scope keeps
/// receiving changes.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.SampleRateConversionItem) _this).Changed -= (Action<Zalsabex.Broker.Api.SampleRateConversionItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SampleRateConversionItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
