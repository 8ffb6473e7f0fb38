/*
 * Exposes the track counts of a LibraryMaintenanceInfo to the Zendazo runtime as stateless getter
 * and setter pairs. Getters box one count and wrap it with binding.MakeDynamic. Setters run the
 * incoming Value through binding.CoerceValue with typeof(int), unbox the result and assign it to
 * the matching property.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_LibraryMaintenanceInfo {

	/// <summary>
	/// The (object) cast boxes the count so MakeDynamic gets an object. The number itself passes
	/// through unchanged.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_unconfigured_storage_track_count(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).UnconfiguredStorageTrackCount);
	}

	public static Zendazo.Runtime.Value property_get_total_track_count(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).TotalTrackCount);
	}

	public static Zendazo.Runtime.Value property_get_disabled_storage_track_count(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).DisabledStorageTrackCount);
	}

	public static Zendazo.Runtime.Value property_get_deleted_track_count(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).DeletedTrackCount);
	}

	public static Zendazo.Runtime.Value property_get_available_track_count(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).AvailableTrackCount);
	}

	/// <summary>
	/// Unboxing needs the coerced result to be exactly a boxed int. A boxed long such as 5L throws
	/// InvalidCastException, and null throws NullReferenceException, so nothing is assigned.
	/// </summary>
	public static void property_set_unconfigured_storage_track_count(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).UnconfiguredStorageTrackCount = (int)binding.CoerceValue(value, typeof(int));
	}

	public static void property_set_total_track_count(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).TotalTrackCount = (int)binding.CoerceValue(value, typeof(int));
	}

	public static void property_set_disabled_storage_track_count(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).DisabledStorageTrackCount = (int)binding.CoerceValue(value, typeof(int));
	}

	/// <summary>
	/// Each setter writes one count only and never recomputes TotalTrackCount or
	/// AvailableTrackCount. The counts agree only if callers set them together.
	/// </summary>
	public static void property_set_deleted_track_count(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).DeletedTrackCount = (int)binding.CoerceValue(value, typeof(int));
	}

	public static void property_set_available_track_count(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.LibraryMaintenanceInfo)that).AvailableTrackCount = (int)binding.CoerceValue(value, typeof(int));
	}

}
