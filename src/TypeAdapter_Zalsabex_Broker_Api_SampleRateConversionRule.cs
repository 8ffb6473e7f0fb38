/*
 * Lets a Binding scope read a SampleRateConversionRule's supported output rates, current output
 * rate and input rate. It finds the static output-rate setter on
 * brooexposure_BROKERSampleRateConversionRule by reflection, and connects or disconnects the
 * scope's Handler1 to the rule's Changed event.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SampleRateConversionRule
{

/// <summary>
/// The list of supported rates is handed to MakeDynamic as it is; this class does not check that
/// OutputSampleRate is among them.
/// </summary>
public static Value property_get_supported_output_sample_rates(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionRule) _this).SupportedOutputSampleRates);
}

public static Value property_get_output_sample_rate(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionRule) _this).OutputSampleRate);
}

public static Value property_get_input_sample_rate(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SampleRateConversionRule) _this).InputSampleRate);
}
/// <summary>
/// The rate parameter is looked up as Nullable&lt;int&gt;, so the found method can be called with
/// null. A method taking a plain int would not match, and the array would then contain null.
/// </summary>
public static System.Reflection.MethodBase[] method_set_output_sample_rate() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSampleRateConversionRule).GetMethod("method_set_output_sample_rate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SampleRateConversionRule), typeof (System.Nullable<System.Int32>), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// Each call adds one more handler; unsubscribe with the same scope removes one of them, because
/// delegates with equal target and method compare equal.
/// </summary>
public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.SampleRateConversionRule) _this).Changed += (Action<Zalsabex.Broker.Api.SampleRateConversionRule> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SampleRateConversionRule>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.SampleRateConversionRule) _this).Changed -= (Action<Zalsabex.Broker.Api.SampleRateConversionRule> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SampleRateConversionRule>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
