/*
 * Exposes a MultiTrackEdit to the Zendazo runtime in two ways. Getters cast the object and pass
 * one property_ member, such as the performance dates, credits, import_date, the flags or
 * media_number, to binding.MakeDynamic. method_discard, method_save and method_load return
 * single-entry MethodBase arrays found by reflection. No setters are defined, and no state is kept
 * between calls.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiTrackEdit
{
	/// <summary>
	/// An obj that is not a MultiTrackEdit throws InvalidCastException and a null obj throws
	/// NullReferenceException; all getters here share that behavior.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_performance_location(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_performance_location);
	}

	public static Zendazo.Runtime.Value property_get_performance_end_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_performance_end_date);
	}

	public static Zendazo.Runtime.Value property_get_performance_start_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_performance_start_date);
	}

	public static Zendazo.Runtime.Value property_get_credits(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_credits);
	}

	public static Zendazo.Runtime.Value property_get_import_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_import_date);
	}

	public static Zendazo.Runtime.Value property_get_is_hidden(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_is_hidden);
	}

	public static Zendazo.Runtime.Value property_get_is_explicit(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_is_explicit);
	}

	public static Zendazo.Runtime.Value property_get_is_pick(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_is_pick);
	}

	public static Zendazo.Runtime.Value property_get_is_live(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_is_live);
	}

	/// <summary>
	/// media_number is handed to MakeDynamic in whatever type the model declares; no range or
	/// format check happens here.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiTrackEdit)obj).property_media_number);
	}
	/// <summary>
	/// Both method_discard and method_save are matched with an empty Type[], so only their
	/// parameterless instance overloads qualify.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiTrackEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	public static System.Reflection.MethodBase[] method_save()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiTrackEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// method_load must take two parameters, an IList of TrackBase and then an Action of string. If
	/// the model's parameter count changes, GetMethod returns null, and that null lands in the
	/// array's only slot.
	/// </summary>
	public static System.Reflection.MethodBase[] method_load()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiTrackEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>), typeof(System.Action<string>) }, null);
		return methodBases;
	}

}
