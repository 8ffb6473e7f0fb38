/*
 * Connects MultiPerformersEditUnit to the Zendazo runtime. Five getters cast the object and pass
 * is_valid, changed, existing, value_dels or value_adds to binding.MakeDynamic. Six method_
 * members reflect on the type for create_fake, revert and the four add and remove operations, each
 * returning a fresh one-element MethodBase array. Nothing is cached, so repeated calls repeat the
 * reflection search.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiPerformersEditUnit
{
	/// <summary>
	/// Every getter casts before reading, so an object of another model type throws
	/// InvalidCastException and a null obj throws NullReferenceException.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiPerformersEditUnit)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiPerformersEditUnit)obj).property_changed);
	}

	/// <summary>
	/// existing is read with no filtering or conversion, so MakeDynamic receives whatever the model
	/// returns, including null.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_existing(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiPerformersEditUnit)obj).property_existing);
	}

	public static Zendazo.Runtime.Value property_get_value_dels(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiPerformersEditUnit)obj).property_value_dels);
	}

	public static Zendazo.Runtime.Value property_get_value_adds(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiPerformersEditUnit)obj).property_value_adds);
	}
	/// <summary>
	/// Requires an instance method_create_fake with a single string parameter; a missing or
	/// differently shaped method yields a null element rather than an exception here.
	/// </summary>
	public static System.Reflection.MethodBase[] method_create_fake()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_create_fake", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// All four list operations below are keyed on one PerformerLite argument each. The method name
	/// string, not the compiler, ties each lookup to the model, so a rename on the model side needs
	/// a matching edit here.
	/// </summary>
	public static System.Reflection.MethodBase[] method_remove_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_remove_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_remove_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_remove_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_add_value_dels()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_add_value_dels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methodBases;
	}

	/// <summary>
	/// Unlike the credits unit, whose method_add_value_adds takes three arguments, this one takes a
	/// single PerformerLite.
	/// </summary>
	public static System.Reflection.MethodBase[] method_add_value_adds()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiPerformersEditUnit).GetMethod("method_add_value_adds", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
		return methodBases;
	}

}
