/*
 * Exposes a PEQChannel to the script runtime. It provides getters for its hidden flag, enabled
 * flag and channel value, a lookup of the static method_set_enabled on
 * brooexposure_BROKERPEQChannel, and Changed-event hooks that route notifications to the binding's
 * Handler1.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQChannel
{
	public static Value property_get_is_hidden(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQChannel)target).IsHidden);
	}
	
	public static Value property_get_is_enabled(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQChannel)target).IsEnabled);
	}
	
	public static Value property_get_channel(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQChannel)target).Channel);
	}
	
	/// <summary>
	/// The lookup matches only a static method taking a PEQChannel, a bool and an
	/// Action&lt;string&gt;, in that order; with any other signature the array's single slot is
	/// null.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQChannel).GetMethod("method_set_enabled",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQChannel), typeof(bool), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// subscribe and unsubscribe must receive the same binding instance for the later removal to
	/// match.
	/// </summary>
	public static void subscribe(Binding bnd,object obj)
	{
		((PEQChannel)obj).Changed+=(Action<PEQChannel>)Delegate.CreateDelegate(typeof(Action<PEQChannel>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding bnd,object obj)
	{
		((PEQChannel)obj).Changed-=(Action<PEQChannel>)Delegate.CreateDelegate(typeof(Action<PEQChannel>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
