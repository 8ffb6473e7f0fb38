/*
 * Lets the Zendazo runtime reach a MultiStringsEditUnit. Getters wrap is_valid, changed,
 * value_dels and value_adds through binding.MakeDynamic. The method_ members return one-element
 * MethodBase arrays, found by reflection, for revert and for the add and remove operations, each
 * keyed on a string parameter. There is no existing getter here, unlike the credits and performers
 * units.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiStringsEditUnit
{
	/// <summary>
	/// The cast fails with InvalidCastException before any member is read, and a null obj throws
	/// NullReferenceException.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiStringsEditUnit)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiStringsEditUnit)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_value_dels(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiStringsEditUnit)obj).property_value_dels);
	}

	public static Zendazo.Runtime.Value property_get_value_adds(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiStringsEditUnit)obj).property_value_adds);
	}
	/// <summary>
	/// Matches only a parameterless method_revert among instance methods, public or not; static
	/// methods of that name are not considered.
	/// </summary>
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiStringsEditUnit).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// The remove and add lookups pass typeof(string) as the single parameter type, so each matches
	/// the one-string method of its name; with no match the array holds null.
	/// </summary>
	public static System.Reflection.MethodBase[] method_remove_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiStringsEditUnit).GetMethod("method_remove_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_remove_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiStringsEditUnit).GetMethod("method_remove_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_add_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiStringsEditUnit).GetMethod("method_add_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

	/// <summary>
	/// As with the other lookups, each call allocates a new array and repeats the reflection
	/// search, so callers that invoke often pay that cost every time.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiStringsEditUnit).GetMethod("method_add_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

}
