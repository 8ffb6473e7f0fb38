/*
 * Gives the script runtime access to an EqualizerBand through four read-only getters, three method
 * lookups and change-notification hooks. Getters cast the target and wrap values with
 * binding.MakeDynamic, but the gain getter reads through brooexposure_BROKEREqualizerBand rather
 * than the model property. The method_* functions return reflection handles to same-named static
 * methods on that class. subscribe and unsubscribe attach and detach the binding's Handler1 on the
 * band's Changed event.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_EqualizerBand
{
	public static Value property_get_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(brooexposure_BROKEREqualizerBand.property_get_gain_db((EqualizerBand)target));
	}
	
	public static Value property_get_min_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerBand)target).MinGainDb);
	}
	
	public static Value property_get_max_gain_db(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerBand)target).MaxGainDb);
	}
	
	public static Value property_get_frequency(Binding binding, object target)
	{
		return binding.MakeDynamic(((EqualizerBand)target).Frequency);
	}
	
	/// <summary>
	/// Each lookup returns a one-element array holding the static method whose parameter list
	/// exactly matches the given types; when no such overload exists, GetMethod returns null and
	/// that slot is null. The begin and end variants take a plain Action, while method_set_gain_db
	/// takes Action&lt;string&gt;.
	/// </summary>
	public static MethodBase[] method_end_set_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerBand).GetMethod("method_end_set_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerBand), typeof(double), typeof(Action) }, null);
		return _;
	}
	
	public static MethodBase[] method_begin_set_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerBand).GetMethod("method_begin_set_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerBand), typeof(double), typeof(Action) }, null);
		return _;
	}
	
	public static MethodBase[] method_set_gain_db()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKEREqualizerBand).GetMethod("method_set_gain_db",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(EqualizerBand), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	public static void subscribe(Binding bnd,object obj)
	{
		((EqualizerBand)obj).Changed+=(Action<EqualizerBand>)Delegate.CreateDelegate(typeof(Action<EqualizerBand>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	/// <summary>
	/// Removal works with a freshly created delegate because delegates with the same target and
	/// method compare equal.
	/// </summary>
	public static void unsubscribe(Binding bnd,object obj)
	{
		((EqualizerBand)obj).Changed-=(Action<EqualizerBand>)Delegate.CreateDelegate(typeof(Action<EqualizerBand>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
