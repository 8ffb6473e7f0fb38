/*
 * Adapts a PEQSOS for scripts with getters for Channels and the coefficients B2, B1, B0, A2 and
 * A1, a setter-method lookup for each of those five, and Changed-event hooks. All five lookups
 * share one signature, PEQSOS, double, Action<string>, and differ only in the method name string.
 * A mistyped name therefore yields a null slot rather than a compile error.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQSOS
{
	public static Value property_get_channels(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).Channels);
	}
	
	public static Value property_get_b2(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).B2);
	}
	
	public static Value property_get_b1(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).B1);
	}
	
	public static Value property_get_b0(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).B0);
	}
	
	public static Value property_get_a2(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).A2);
	}
	
	public static Value property_get_a1(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQSOS)target).A1);
	}
	
	/// <summary>
	/// Each coefficient is written through its own static method on brooexposure_BROKERPEQSOS. This
	/// adapter never assigns coefficient properties directly, unlike the
	/// ConvolutionFilterParseError adapter, which sets properties after CoerceValue.
	/// </summary>
	public static MethodBase[] method_set_b2()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQSOS).GetMethod("method_set_b2",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQSOS), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	public static MethodBase[] method_set_b1()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQSOS).GetMethod("method_set_b1",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQSOS), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	public static MethodBase[] method_set_b0()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQSOS).GetMethod("method_set_b0",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQSOS), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	public static MethodBase[] method_set_a2()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQSOS).GetMethod("method_set_a2",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQSOS), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// method_set_a1 completes the set. Channels has a getter but no setter lookup, so scripts can
	/// read it through this adapter but not change it.
	/// </summary>
	public static MethodBase[] method_set_a1()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQSOS).GetMethod("method_set_a1",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQSOS), typeof(double), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// The cast to Action&lt;PEQSOS&gt; matches the Changed event's delegate type, which +=
	/// requires, because CreateDelegate returns an untyped Delegate.
	/// </summary>
	public static void subscribe(Binding bnd,object obj)
	{
		((PEQSOS)obj).Changed+=(Action<PEQSOS>)Delegate.CreateDelegate(typeof(Action<PEQSOS>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	/// <summary>
	/// Detaching relies on delegate equality of target and method, so the same bnd passed to
	/// subscribe must be passed here; a different Binding leaves the original handler attached.
	/// </summary>
	public static void unsubscribe(Binding bnd,object obj)
	{
		((PEQSOS)obj).Changed-=(Action<PEQSOS>)Delegate.CreateDelegate(typeof(Action<PEQSOS>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
