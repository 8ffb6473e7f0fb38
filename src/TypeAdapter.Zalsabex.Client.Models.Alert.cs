/*
 * Read-only binding adapter for Alert, with three getters and a string-keyed subscript but no
 * setters and no change subscription.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Alert
{
    /// <summary>
    /// Type is read through the static helper brooexposure_Alert.property_get_type, which takes the
    /// alert as its argument, instead of a direct member access.
    /// </summary>
    public static Value property_get_type( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( global::Zalsabex.Client.Models.brooexposure_Alert.property_get_type( ( ( global::Zalsabex.Client.Models.Alert) arg1 ) ) ) );
    }
    public static Value property_get_text( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Alert) arg1 ).Text );
    }
    public static Value property_get_sender( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Alert) arg1 ).Sender );
    }
    public static Value subscript_get( Binding arg0, object arg1, Value arg2 )
    {
        // The key Value is coerced to string before it reaches the model's own subscript_get.
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Alert) arg1 ).subscript_get( ( (string)arg0.CoerceValue( arg2, typeof(string) ) ) ) );
    }
}
