/// <summary>
/// Exposes three boolean cleanup flags of Zalsabex.Broker.Api.LibraryMaintenance to the Zendazo
/// runtime. Unlike plain property adapters, every getter and setter here forwards to static methods
/// on Zalsabex.Client.brooexposure_BROKERLibraryMaintenance, passing the cast maintenance object.
/// That class therefore decides how each flag is read and stored.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LibraryMaintenance
{
    public static Zendazo.Runtime.Value
    property_get_clean_up_disabled_storage_tracks(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // The helper's return value is boxed and wrapped by MakeDynamic. The obj cast happens
        // before the helper call, so a wrong type fails here rather than inside the helper.
        return binding.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_get_clean_up_disabled_storage_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj));
    }

    public static Zendazo.Runtime.Value
    property_get_clean_up_unconfigured_storage_tracks(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_get_clean_up_unconfigured_storage_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj));
    }

    public static Zendazo.Runtime.Value
    property_get_clean_up_deleted_tracks(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_get_clean_up_deleted_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj));
    }

    public static void
    property_set_clean_up_disabled_storage_tracks(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        // The value is coerced to bool and unboxed before the helper runs. A value that does not
        // become a boxed bool throws, and the helper is never called, so the flag is left
        // unchanged.
        Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_set_clean_up_disabled_storage_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj, (bool)binding.CoerceValue(value0, typeof(bool)));
    }

    public static void
    property_set_clean_up_unconfigured_storage_tracks(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_set_clean_up_unconfigured_storage_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj, (bool)binding.CoerceValue(value0, typeof(bool)));
    }

    public static void
    property_set_clean_up_deleted_tracks(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        Zalsabex.Client.brooexposure_BROKERLibraryMaintenance.property_set_clean_up_deleted_tracks((Zalsabex.Broker.Api.LibraryMaintenance)obj, (bool)binding.CoerceValue(value0, typeof(bool)));
    }
}
