/*
 * Exposes one speaker rule to the binding runtime. Each getter casts the untyped target to
 * SpeakerSetupRule and wraps the property with MakeDynamic. Writes are not done here; instead each
 * method_set lookup returns the static exposure method that takes the rule, the new value and a
 * string callback. Changed events are routed to the scope's Handler1 through subscribe, and
 * unsubscribe detaches them.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

/// <summary>
/// Adapts SpeakerSetupRule, one speaker channel; channel and computed delay are read-only, while
/// phase, gain and distance can be set.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SpeakerSetupRule
{

public static Value property_get_invert_phase(Zendazo.Runtime.Binding scope, object _this)
{
// A target that is not a SpeakerSetupRule throws InvalidCastException here, before any property is
// read.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupRule) _this).InvertPhase);
}

public static Value property_get_gain_db(Zendazo.Runtime.Binding scope, object _this)
{
// The gain is wrapped as stored, and this adapter applies no range check.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupRule) _this).GainDb);
}

public static Value property_get_distance_cm(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupRule) _this).DistanceCm);
}

/// <summary>
/// Has no setter; change distance instead and read this back after Changed fires.
/// </summary>
public static Value property_get_computed_delay_ms(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupRule) _this).ComputedDelayMs);
}

public static Value property_get_channel(Zendazo.Runtime.Binding scope, object _this)
{
// There is no method_set lookup for the channel, so scripts can read it but never change it.
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupRule) _this).Channel);
}
public static System.Reflection.MethodBase[] method_set_invert_phase() { 
// The array always has exactly one slot, and a signature mismatch leaves that slot null instead of
// throwing at this point.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSpeakerSetupRule).GetMethod("method_set_invert_phase", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SpeakerSetupRule), typeof (System.Boolean), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// Gain and distance both take Double; the parameter types here must stay in step with the model's
/// setter signatures.
/// </summary>
public static System.Reflection.MethodBase[] method_set_gain_db() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSpeakerSetupRule).GetMethod("method_set_gain_db", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SpeakerSetupRule), typeof (System.Double), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_distance_cm() { 
// Both this lookup and the gain lookup use the (rule, Double, Action<string>) shape, but each
// names its own method. Changing one model setter leaves the other lookup unaffected.
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSpeakerSetupRule).GetMethod("method_set_distance_cm", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SpeakerSetupRule), typeof (System.Double), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// Notifications come per rule, so the subscriber is told which channel changed.
/// </summary>
public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.SpeakerSetupRule) _this).Changed += (Action<Zalsabex.Broker.Api.SpeakerSetupRule> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SpeakerSetupRule>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// This builds a delegate equal to the one subscribe added, with the same scope and Handler1, so -=
/// can remove it. Passing a different scope leaves the original handler attached.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.SpeakerSetupRule) _this).Changed -= (Action<Zalsabex.Broker.Api.SpeakerSetupRule> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SpeakerSetupRule>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
