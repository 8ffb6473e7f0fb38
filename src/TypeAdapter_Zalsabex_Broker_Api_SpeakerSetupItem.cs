/*
 * Lets a Binding scope read a SpeakerSetupItem's phase-inversion support flag, its speaker
 * collection and its current phase inversion. It finds the static invert-phase setter on
 * brooexposure_BROKERSpeakerSetupItem by reflection, and hooks or unhooks the scope's Handler1 on
 * the item's Changed event.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SpeakerSetupItem
{

public static Value property_get_supports_invert_phase(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupItem) _this).SupportsInvertPhase);
}

public static Value property_get_speakers(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupItem) _this).Speakers);
}

/// <summary>
/// InvertPhase is read even when SupportsInvertPhase is false; nothing here links the two.
/// </summary>
public static Value property_get_invert_phase(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.SpeakerSetupItem) _this).InvertPhase);
}
/// <summary>
/// Matched by exact parameter types: the item, Boolean and Action&lt;string&gt;. GetMethod yields
/// null when nothing matches, leaving a null entry in the array.
/// </summary>
public static System.Reflection.MethodBase[] method_set_invert_phase() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERSpeakerSetupItem).GetMethod("method_set_invert_phase", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.SpeakerSetupItem), typeof (System.Boolean), typeof (System.Action<string>)}, null)}; }

public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.SpeakerSetupItem) _this).Changed += (Action<Zalsabex.Broker.Api.SpeakerSetupItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SpeakerSetupItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Detaching relies on delegate equality by target and method, so it must be given the same scope
/// object that subscribe was given.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.SpeakerSetupItem) _this).Changed -= (Action<Zalsabex.Broker.Api.SpeakerSetupItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SpeakerSetupItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
