/*
 * Adapts an EqualizerItem for the script runtime in the same shape as the band adapter. It
 * provides getters for preamp gain, its limits and the band list, four method lookups, and
 * Changed-event hooks. The preamp gain is read through brooexposure_BROKEREqualizerItem, and the
 * other values come straight from the model, each wrapped by binding.MakeDynamic.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_EqualizerItem
{
	public static Value property_get_preamp_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(brooexposure_BROKEREqualizerItem.property_get_preamp_gain_db((EqualizerItem)target));
	}
	
	public static Value property_get_min_preamp_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerItem)target).MinPreampGainDb);
	}
	
	public static Value property_get_max_preamp_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerItem)target).MaxPreampGainDb);
	}
	
	public static Value property_get_bands(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerItem)target).Bands);
	}
	
	public static MethodBase[] method_end_set_preamp_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerItem).GetMethod("method_end_set_preamp_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerItem), typeof(double), typeof(Action) }, null);
		return _;
	}
	
	public static MethodBase[] method_begin_set_preamp_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerItem).GetMethod("method_begin_set_preamp_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerItem), typeof(double), typeof(Action) }, null);
		return _;
	}
	
	public static MethodBase[] method_set_preamp_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerItem).GetMethod("method_set_preamp_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerItem), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// method_reset_all is looked up with only the item and an Action&lt;string&gt;, with no value
	/// argument, unlike the three preamp setter lookups.
	/// </summary>
	public static MethodBase[] method_reset_all()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerItem).GetMethod("method_reset_all",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerItem), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// CreateDelegate binds Handler1 with bnd as its instance. Handler1 is resolved by its single
	/// object parameter, which the Action&lt;EqualizerItem&gt; delegate can bind because the item
	/// converts to object by reference. If no Handler1 with that signature exists, GetMethod yields
	/// null and CreateDelegate throws.
	/// </summary>
	public static void subscribe(Binding bnd,object obj)
	{
		((EqualizerItem)obj).Changed+=(Action<EqualizerItem>)Delegate.CreateDelegate(typeof(Action<EqualizerItem>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	/// <summary>
	/// Calling subscribe twice adds two handlers, and each needs its own unsubscribe to be removed.
	/// </summary>
	public static void unsubscribe(Binding bnd,object obj)
	{
		((EqualizerItem)obj).Changed-=(Action<EqualizerItem>)Delegate.CreateDelegate(typeof(Action<EqualizerItem>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
