/*
 * Adapts the closed generic MultiEditRefUnit<string> to the Zendazo runtime. It exposes is_valid,
 * changed and value for reading, value for writing, and a reflected method_revert.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiEditRefUnit_bt_1l_System_String_l
{
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<string>)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<string>)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<string>)obj).property_value);
	}

	/// <summary>
	/// The incoming Value goes through binding.CoerceValue with typeof(string), and the result is
	/// cast to string. If coercion yields a non-string object, the cast throws
	/// InvalidCastException; a null result is assigned as null.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value val)
	{
		((Zalsabex.Client.Models.MultiEditRefUnit<string>)obj).property_value = (string)binding.CoerceValue(val, typeof(string));
	}
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiEditRefUnit<string>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

}
