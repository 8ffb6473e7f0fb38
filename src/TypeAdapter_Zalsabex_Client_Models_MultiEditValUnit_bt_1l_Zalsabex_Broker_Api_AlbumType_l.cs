/*
 * Adapts MultiEditValUnit closed over AlbumType, a separate generic from MultiEditRefUnit. It
 * exposes is_valid, changed and value, a value setter and method_revert.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiEditValUnit_bt_1l_Zalsabex_Broker_Api_AlbumType_l
{
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_is_valid);
	}

	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_changed);
	}

	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_value);
	}

	/// <summary>
	/// The coerced object must be an AlbumType for the cast to pass; otherwise an exception is
	/// thrown and property_value keeps its previous value.
	/// </summary>
	public static void property_set_value(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value val)
	{
		((Zalsabex.Client.Models.MultiEditValUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_value = (Zalsabex.Broker.Api.AlbumType)binding.CoerceValue(val, typeof(Zalsabex.Broker.Api.AlbumType));
	}
	/// <summary>
	/// Reflection runs on MultiEditValUnit&lt;AlbumType&gt; rather than the open generic, so the
	/// returned MethodBase can be invoked directly on instances of this closed type.
	/// </summary>
	public static System.Reflection.MethodBase[] method_revert()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiEditValUnit<Zalsabex.Broker.Api.AlbumType>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

}
