/*
 * Adapts a PEQRemix for scripts with getters for Rules and Channels, lookups of method_create_rule
 * and method_remove_rules on brooexposure_BROKERPEQRemix, and Changed-event hooks that forward to
 * the binding's Handler1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQRemix
{
	public static Value property_get_rules(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQRemix)target).Rules);
	}
	
	public static Value property_get_channels(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQRemix)target).Channels);
	}
	
	/// <summary>
	/// The create-rule lookup requires parameters in this order: the remix, two DspChannel values,
	/// a double and an Action&lt;string&gt;. Reordering or changing any of them makes GetMethod
	/// return null.
	/// </summary>
	public static MethodBase[] method_create_rule()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQRemix).GetMethod("method_create_rule",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQRemix), typeof(DspChannel), typeof(DspChannel), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// Removal is declared against IList&lt;PEQRemixRule&gt;, so the static method must use exactly
	/// that parameter type to be found.
	/// </summary>
	public static MethodBase[] method_remove_rules()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQRemix).GetMethod("method_remove_rules",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQRemix), typeof(IList<PEQRemixRule>), typeof(Action<string>) }, null);
		return _;
	}
	
	public static void subscribe(Binding bnd,object obj)
	{
		((PEQRemix)obj).Changed+=(Action<PEQRemix>)Delegate.CreateDelegate(typeof(Action<PEQRemix>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding bnd,object obj)
	{
		((PEQRemix)obj).Changed-=(Action<PEQRemix>)Delegate.CreateDelegate(typeof(Action<PEQRemix>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
