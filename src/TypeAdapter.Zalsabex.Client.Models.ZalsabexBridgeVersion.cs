/*
 * Maps the three fields of a bridge version (a numeric MachineValue, a DisplayValue string and a
 * Branch string) to binding getters and setters.
 */
using Zendazo.Runtime;

/// <summary>
/// Adapter for ZalsabexBridgeVersion with read and write access; it has no subscribe, so the UI is
/// not told when these values change.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ZalsabexBridgeVersion
{
    public static Value property_get_machine_value( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).MachineValue );
    }
    public static Value property_get_display_value( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).DisplayValue );
    }
    public static Value property_get_branch( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).Branch );
    }
    public static void property_set_machine_value( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).MachineValue = (System.Int32)arg0.CoerceValue( arg2, typeof(System.Int32) );
    }
    public static void property_set_display_value( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).DisplayValue = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
    public static void property_set_branch( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.ZalsabexBridgeVersion) arg1 ).Branch = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
}
