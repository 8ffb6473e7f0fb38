/*
 * Binds the closed generic MultiEditRefUnit<Image> to the runtime, with IsValid and Changed
 * read-only, Value readable and writable, and revert offered as a method.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_MultiEditRefUnit_bt_1l_Zalsabex_Broker_Api_Image_l
{
    public static Value property_get_is_valid( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.MultiEditRefUnit<global::Zalsabex.Broker.Api.Image>) arg1 ).property_is_valid );
    }
    public static Value property_get_changed( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.MultiEditRefUnit<global::Zalsabex.Broker.Api.Image>) arg1 ).property_changed );
    }
    public static Value property_get_value( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.MultiEditRefUnit<global::Zalsabex.Broker.Api.Image>) arg1 ).property_value );
    }
    /// <summary>
    /// Coerces to Image and writes property_value; any effect on property_changed or
    /// property_is_valid comes from the model, not from this adapter.
    /// </summary>
    public static void property_set_value( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.MultiEditRefUnit<global::Zalsabex.Broker.Api.Image>) arg1 ).property_value = (global::Zalsabex.Broker.Api.Image)arg0.CoerceValue( arg2, typeof(global::Zalsabex.Broker.Api.Image) );
    }
    public static System.Reflection.MethodBase[] method_revert()
    {
        // An empty Type array matches only a parameterless method_revert, so an overload that
        // takes parameters is never returned.
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.MultiEditRefUnit<global::Zalsabex.Broker.Api.Image>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{  }, null ) };
    }
}
