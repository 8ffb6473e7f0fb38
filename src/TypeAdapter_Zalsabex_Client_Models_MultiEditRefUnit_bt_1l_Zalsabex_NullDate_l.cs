/*
 * Adapts MultiEditRefUnit closed over NullDate, with the same read, write and revert members as
 * the other ref-unit adapters but typed for NullDate.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiEditRefUnit_bt_1l_Zalsabex_NullDate_l
{
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDate>)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDate>)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDate>)obj).property_value);
	}

	/// <summary>
	/// The value is coerced to NullDate and then cast, and the assignment happens only after both
	/// succeed, so a failed coercion or cast leaves the model's value unchanged.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value val)
	{
		((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDate>)obj).property_value = (Zalsabex.NullDate)binding.CoerceValue(val, typeof(Zalsabex.NullDate));
	}
	/// <summary>
	/// method_revert is matched as a parameterless instance method of this closed type only.
	/// </summary>
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDate>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

}
