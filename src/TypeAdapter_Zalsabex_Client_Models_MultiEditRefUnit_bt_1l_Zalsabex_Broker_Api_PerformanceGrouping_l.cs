/*
 * Adapts MultiEditRefUnit closed over PerformanceGrouping. Getters wrap is_valid, changed and
 * value, a setter writes value after coercion, and method_revert is found by reflection.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiEditRefUnit_bt_1l_Zalsabex_Broker_Api_PerformanceGrouping_l
{
	/// <summary>
	/// The cast needs this exact closed type: a MultiEditRefUnit over string or NullDate passed
	/// here throws InvalidCastException, so each type argument needs its own adapter class.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.Broker.Api.PerformanceGrouping>)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.Broker.Api.PerformanceGrouping>)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.Broker.Api.PerformanceGrouping>)obj).property_value);
	}

	/// <summary>
	/// CoerceValue is asked for a PerformanceGrouping and its object result is cast to that type,
	/// so a coercion that returns anything else throws before the model's value is assigned.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value val)
	{
		((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.Broker.Api.PerformanceGrouping>)obj).property_value = (Zalsabex.Broker.Api.PerformanceGrouping)binding.CoerceValue(val, typeof(Zalsabex.Broker.Api.PerformanceGrouping));
	}
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.Broker.Api.PerformanceGrouping>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

}
