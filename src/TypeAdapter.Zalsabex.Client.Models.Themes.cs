/*
 * Binds the Themes model so that the current theme can be read and replaced, single themes can be
 * fetched by integer index, and Changed notifies the Binding through Handler1.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Themes
{
    public static Value property_get_current_theme( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Themes) arg1 ).CurrentTheme );
    }
    public static void property_set_current_theme( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.Themes) arg1 ).CurrentTheme = (global::Zalsabex.Client.Models.Theme)arg0.CoerceValue( arg2, typeof(global::Zalsabex.Client.Models.Theme) );
    }
    public static Value subscript_get( Binding arg0, object arg1, Value arg2 )
    {
        // The index Value is coerced to Int32 and unboxed, so a null coercion result throws
        // NullReferenceException. The lookup itself is done by the static
        // brooexposure_Themes.subscript_get, with the Themes instance as its first argument.
        return arg0.MakeDynamic( ( global::Zalsabex.Client.Models.brooexposure_Themes.subscript_get( ( ( global::Zalsabex.Client.Models.Themes) arg1 ),( (System.Int32)arg0.CoerceValue( arg2, typeof(System.Int32) ) ) ) ) );
    }
    public static void subscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Themes) arg1 ).Changed += ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
    public static void unsubscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Themes) arg1 ).Changed -= ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
}
