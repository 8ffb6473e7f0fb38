/*
 * Bridges MultiWorkEdit to the Zendazo runtime. Read-only getters for composers, the composition
 * dates, form, period and type each cast the object and wrap the member via binding.MakeDynamic.
 * Reflected lookups for method_discard, method_save and method_load return one-element MethodBase
 * arrays. Each call works only from the object it is given and keeps nothing.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiWorkEdit
{
	/// <summary>
	/// The cast fails with InvalidCastException for any other type, and a null obj throws
	/// NullReferenceException.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_composers);
	}

	public static Zendazo.Runtime.Value property_get_composition_end_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_composition_end_date);
	}

	public static Zendazo.Runtime.Value property_get_composition_start_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_composition_start_date);
	}

	public static Zendazo.Runtime.Value property_get_form(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_form);
	}

	public static Zendazo.Runtime.Value property_get_period(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_period);
	}

	public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiWorkEdit)obj).property_type);
	}
	/// <summary>
	/// Instance methods of any visibility are searched, but the name string must match the model
	/// exactly, since the compiler does not check it.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiWorkEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_save()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiWorkEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// The parameter list names WorkBase rather than AlbumBase or TrackBase. A method_load on
	/// MultiWorkEdit without two parameters yields a null entry.
	/// </summary>
	public static System.Reflection.MethodBase[] method_load()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiWorkEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase>), typeof(System.Action<string>) }, null);
		return methodBases;
	}

}
