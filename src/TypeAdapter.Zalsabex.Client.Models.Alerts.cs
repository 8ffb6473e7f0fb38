/*
 * Binds the Alerts collection model to the Zendazo runtime through two read-only getters,
 * reflection lookups for the methods the runtime may invoke, and subscribe/unsubscribe calls that
 * hook a Binding to the model's Changed event. The method_* functions call nothing themselves.
 * Each returns MethodBase candidates resolved by exact parameter types, and Type.GetMethod puts
 * null in a slot when no member has that signature.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Alerts
{
    public static Value property_get_current_dwell_ms( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Alerts) arg1 ).CurrentDwellMs );
    }
    public static Value property_get_count( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Alerts) arg1 ).Count );
    }
    public static System.Reflection.MethodBase[] method_set_dismissed_alert_handler()
    {
        // The handler setters are static methods on brooexposure_Alerts, so the Alerts instance is
        // an explicit first parameter and the lookup uses BindingFlags.Static rather than
        // Instance.
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.brooexposure_Alerts).GetMethod("method_set_dismissed_alert_handler", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[]{ typeof(global::Zalsabex.Client.Models.Alerts),typeof(global::Zalsabex.Client.Models.brooexposure_Alerts.AlertHandler) }, null ) };
    }
    public static System.Reflection.MethodBase[] method_set_new_alert_handler()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.brooexposure_Alerts).GetMethod("method_set_new_alert_handler", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[]{ typeof(global::Zalsabex.Client.Models.Alerts),typeof(global::Zalsabex.Client.Models.brooexposure_Alerts.AlertHandler) }, null ) };
    }
    public static System.Reflection.MethodBase[] method_generate()
    {
        // Returns both Generate overloads, with the five-parameter one (Guid?, string, string,
        // bool, string) first and the four-parameter one second, leaving the choice between them
        // to the caller.
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.Alerts).GetMethod("Generate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(global::System.Nullable<global::System.Guid>),typeof(string),typeof(string),typeof(System.Boolean),typeof(string) }, null ),
            typeof(global::Zalsabex.Client.Models.Alerts).GetMethod("Generate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(global::System.Nullable<global::System.Guid>),typeof(string),typeof(string),typeof(System.Boolean) }, null ) };
    }
    public static System.Reflection.MethodBase[] method_dismiss_alert()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.Alerts).GetMethod("DismissAlert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(global::Zalsabex.Client.Models.Alert) }, null ) };
    }
    /// <summary>
    /// Binds Binding.Handler1(object) on arg0 into a DataSourceChangedDelegate and adds it to
    /// Changed; CreateDelegate throws if Handler1 cannot be bound to that delegate type.
    /// </summary>
    public static void subscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Alerts) arg1 ).Changed += ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
    /// <summary>
    /// Builds a fresh delegate with the same target and method. Such delegates compare equal, so -=
    /// removes the one subscribe added for this Binding and does nothing if none was added.
    /// </summary>
    public static void unsubscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Alerts) arg1 ).Changed -= ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
}
