/// <summary>
/// Gives paired static read and write accessors for nine properties of Zalsabex.Broker.Api.AppType:
/// eight are set from bool values and Name is set from a string. Each accessor takes the target
/// instance as a plain object. Every getter casts that object, reads the property, boxes it and
/// returns whatever arg0.MakeDynamic builds from it. Every setter asks arg0.CoerceValue to convert
/// the incoming Zendazo.Runtime.Value to the property's type before assigning it. The methods keep
/// no state of their own, so they can be called in any order, and each call touches only the
/// instance passed in.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AppType
{
    /// <summary>
    /// If arg1 is not an AppType, the cast throws InvalidCastException. A null arg1 passes the cast
    /// but throws NullReferenceException when the property is read. The same holds for every getter
    /// and setter in this class.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_supports_sync_clients(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).SupportsSyncClients); }

    public static Zendazo.Runtime.Value property_get_supports_remote_control(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).SupportsRemoteControl); }

    public static Zendazo.Runtime.Value property_get_shares_zones(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).SharesZones); }

    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).Name); }

    public static Zendazo.Runtime.Value property_get_library_supported(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).LibrarySupported); }

    public static Zendazo.Runtime.Value property_get_is_sync_client(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).IsSyncClient); }

    public static Zendazo.Runtime.Value property_get_is_discoverable(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).IsDiscoverable); }

    public static Zendazo.Runtime.Value property_get_discovers_others(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).DiscoversOthers); }

    public static Zendazo.Runtime.Value property_get_controls_others(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AppType)arg1).ControlsOthers); }

    /// <summary>
    /// CoerceValue returns object, and the (System.Boolean) cast unboxes it, so the coerced result
    /// must be a boxed bool. A null or any other boxed type throws before the assignment runs. For
    /// example, if coercion yields a boxed true, SupportsSyncClients becomes true; the other bool
    /// setters below follow the same path.
    /// </summary>
    public static void property_set_supports_sync_clients(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).SupportsSyncClients = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_supports_remote_control(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).SupportsRemoteControl = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_shares_zones(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).SharesZones = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    /// <summary>
    /// Unlike the bool casts, the string cast accepts a null result from CoerceValue, so Name can
    /// be set to null through this path. A result that is not a string still throws
    /// InvalidCastException.
    /// </summary>
    public static void property_set_name(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).Name = (System.String)arg0.CoerceValue(arg2, typeof(System.String)); }

    public static void property_set_library_supported(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).LibrarySupported = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_is_sync_client(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).IsSyncClient = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_is_discoverable(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).IsDiscoverable = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_discovers_others(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).DiscoversOthers = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }

    public static void property_set_controls_others(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Broker.Api.AppType)arg1).ControlsOthers = (System.Boolean)arg0.CoerceValue(arg2, typeof(System.Boolean)); }
}
