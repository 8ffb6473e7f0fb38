/*
 * Adapts a PEQFilter for scripts with eight read-only getters, from SOS through Delay, plus one
 * method lookup and Changed-event hooks. No setters are defined here, so the one write path this
 * adapter exposes is method_set_enabled on brooexposure_BROKERPEQFilter.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQFilter
{
	/// <summary>
	/// Every getter casts target to PEQFilter first, so passing any other object throws
	/// InvalidCastException before the property is read.
	/// </summary>
	public static Value property_get_sos(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).SOS);
	}
	
	public static Value property_get_remix(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).Remix);
	}
	
	public static Value property_get_parametric_equalizer(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).ParametricEqualizer);
	}
	
	public static Value property_get_mute(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).Mute);
	}
	
	public static Value property_get_is_enabled(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).IsEnabled);
	}
	
	public static Value property_get_invert_phase(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).InvertPhase);
	}
	
	public static Value property_get_gain(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).Gain);
	}
	
	public static Value property_get_delay(Binding binding, object target)
	{
		return binding.MakeDynamic(((PEQFilter)target).Delay);
	}
	
	/// <summary>
	/// This lookup has the same name and parameter shape as the PEQChannel lookup, but it is
	/// resolved on brooexposure_BROKERPEQFilter with a PEQFilter first parameter, so the two cannot
	/// be swapped.
	/// </summary>
	public static MethodBase[] method_set_enabled()
	{
		MethodBase[] _ = new MethodBase[1];
		_[0] = (MethodBase)typeof(brooexposure_BROKERPEQFilter).GetMethod("method_set_enabled",
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null,
			new Type[] { typeof(PEQFilter), typeof(bool), typeof(Action<string>) }, null);
		return _;
	}
	
	/// <summary>
	/// Forwards the filter's Changed event to bnd's Handler1, the same instance method used by the
	/// other adapters' hooks.
	/// </summary>
	public static void subscribe(Binding bnd,object obj)
	{
		((PEQFilter)obj).Changed+=(Action<PEQFilter>)Delegate.CreateDelegate(typeof(Action<PEQFilter>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
	
	public static void unsubscribe(Binding bnd,object obj)
	{
		((PEQFilter)obj).Changed-=(Action<PEQFilter>)Delegate.CreateDelegate(typeof(Action<PEQFilter>),bnd,typeof(Binding).GetMethod("Handler1",BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{ typeof(object) }, null));
	}
}
