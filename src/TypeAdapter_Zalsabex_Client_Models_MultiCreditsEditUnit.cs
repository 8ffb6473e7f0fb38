/*
 * Exposes a MultiCreditsEditUnit to the Zendazo runtime. The getters cast the object and wrap
 * is_valid, changed, existing, value_dels or value_adds through binding.MakeDynamic. The method_
 * members reflect on MultiCreditsEditUnit and return single-entry MethodBase arrays for
 * create_fake, revert and the add and remove operations on the two value lists. Every call starts
 * from scratch, with no cached reflection results and no stored state.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiCreditsEditUnit
{
	/// <summary>
	/// A null obj raises NullReferenceException and any other type raises InvalidCastException;
	/// each getter here behaves the same way.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiCreditsEditUnit)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiCreditsEditUnit)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_existing(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiCreditsEditUnit)obj).property_existing);
	}

	public static Zendazo.Runtime.Value property_get_value_dels(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiCreditsEditUnit)obj).property_value_dels);
	}

	public static Zendazo.Runtime.Value property_get_value_adds(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiCreditsEditUnit)obj).property_value_adds);
	}
	/// <summary>
	/// Matches an instance method_create_fake taking exactly one string; public and non-public
	/// members are both searched, so a private method declared on the model itself is found.
	/// </summary>
	public static System.Reflection.MethodBase[] method_create_fake()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_create_fake", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

	/// <summary>
	/// The empty Type[] restricts the match to a parameterless method_revert, so a revert overload
	/// that takes arguments is ignored.
	/// </summary>
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// The remove and add lookups for value_dels and value_adds take one Credit each, so the
	/// parameter type passed here must track the model's signature or the array holds a null entry.
	/// </summary>
	public static System.Reflection.MethodBase[] method_remove_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_remove_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Credit) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_remove_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_remove_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Credit) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_add_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_add_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Credit) }, null);
		return methodBases;
	}

	/// <summary>
	/// Unlike the other add and remove lookups, method_add_value_adds is matched on three
	/// parameters in order: PerformerLite, string, then CreditType. If the count differs, the
	/// single array slot is left null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiCreditsEditUnit).GetMethod("method_add_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite), typeof(string), typeof(Zalsabex.Broker.Api.CreditType) }, null);
		return methodBases;
	}

}
