/*
 * Bridges the Zalsabex.Client.Models.MultiAlbumEdit model to the Zendazo runtime. Each
 * property_get_ method casts an untyped object to MultiAlbumEdit, reads one property_ member and
 * hands it to binding.MakeDynamic, returning the resulting Value. The method_ members instead
 * return a one-element MethodBase array, found by reflection, so a caller can invoke
 * method_discard, method_save or method_load itself. No state is kept between calls. Getters name
 * their members directly, so a rename breaks the build, while the method_ lookups use string names
 * that only fail at run time.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiAlbumEdit
{
	/// <summary>
	/// The cast throws InvalidCastException when obj is not a MultiAlbumEdit, and a null obj ends
	/// in NullReferenceException, so callers must pass the instance type this adapter serves; every
	/// getter below behaves the same way.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_performance_grouping(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_performance_grouping);
	}

	public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_type);
	}

	public static Zendazo.Runtime.Value property_get_credits(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_credits);
	}

	public static Zendazo.Runtime.Value property_get_main_performers(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_main_performers);
	}

	public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_labels);
	}

	public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_genres);
	}

	/// <summary>
	/// The is_ getters that follow differ only in the member read, and this file defines no
	/// setters, so these flags are read-only through this adapter.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_hidden(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_hidden);
	}

	public static Zendazo.Runtime.Value property_get_is_explicit(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_explicit);
	}

	public static Zendazo.Runtime.Value property_get_is_pick(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_pick);
	}

	public static Zendazo.Runtime.Value property_get_is_bootleg(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_bootleg);
	}

	public static Zendazo.Runtime.Value property_get_is_live(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_live);
	}

	public static Zendazo.Runtime.Value property_get_is_compilation(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_is_compilation);
	}

	/// <summary>
	/// The four date getters pass the model's member through unchanged; this adapter does no
	/// conversion, so how an unset date appears is decided by the model and by MakeDynamic.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_recording_end_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_recording_end_date);
	}

	public static Zendazo.Runtime.Value property_get_recording_start_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_recording_start_date);
	}

	public static Zendazo.Runtime.Value property_get_release_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_release_date);
	}

	public static Zendazo.Runtime.Value property_get_original_release_date(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_original_release_date);
	}

	public static Zendazo.Runtime.Value property_get_country(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_country);
	}

	public static Zendazo.Runtime.Value property_get_performed_by(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_performed_by);
	}

	public static Zendazo.Runtime.Value property_get_version(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiAlbumEdit)obj).property_version);
	}
	/// <summary>
	/// Looks up an instance method_discard, public or not, and the empty Type[] admits only an
	/// overload with no parameters. If none exists, GetMethod returns null and the array's single
	/// slot holds null instead of throwing here.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiAlbumEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// Same lookup as method_discard but for method_save; the string must match the model's member
	/// name exactly, since a rename there is not caught by the compiler and only shows up as a null
	/// entry.
	/// </summary>
	public static System.Reflection.MethodBase[] method_save()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiAlbumEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
		return methodBases;
	}

	/// <summary>
	/// Only an instance method_load with two parameters, an IList of AlbumBase and then an Action
	/// taking a string, qualifies; a change in the model's parameter count makes the lookup return
	/// null, and static methods are excluded by the Instance flag.
	/// </summary>
	public static System.Reflection.MethodBase[] method_load()
	{
		var methodBases = new System.Reflection.MethodBase[1];
		methodBases[0] = typeof(Zalsabex.Client.Models.MultiAlbumEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>), typeof(System.Action<string>) }, null);
		return methodBases;
	}

}
