/*
 * Exposes a GenreMappingInfo's local genre, genre and edited flag to the Zendazo runtime. Reads
 * box the property and wrap it with binding.MakeDynamic, and writes coerce the incoming Value to
 * GenreLite or bool.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_GenreMappingInfo {

	/// <summary>
	/// A target that is not a GenreMappingInfo fails the cast with InvalidCastException before the
	/// property is read.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_local_genre(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.GenreMappingInfo)that).LocalGenre);
	}

	public static Zendazo.Runtime.Value property_get_is_edited(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.GenreMappingInfo)that).IsEdited);
	}

	public static Zendazo.Runtime.Value property_get_genre(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.GenreMappingInfo)that).Genre);
	}

	public static void property_set_local_genre(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.GenreMappingInfo)that).LocalGenre = (Zalsabex.Broker.Api.GenreLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.GenreLite));
	}

	/// <summary>
	/// The coerced result is unboxed to bool, so null throws NullReferenceException and any other
	/// boxed type throws InvalidCastException.
	/// </summary>
	public static void property_set_is_edited(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.GenreMappingInfo)that).IsEdited = (bool)binding.CoerceValue(value, typeof(bool));
	}

	public static void property_set_genre(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.GenreMappingInfo)that).Genre = (Zalsabex.Broker.Api.GenreLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.GenreLite));
	}

}
