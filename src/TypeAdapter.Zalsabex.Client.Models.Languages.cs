/*
 * Lets the binding layer read and replace the current Language and follow changes to it through
 * the Changed event.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Languages
{
    public static Value property_get_current_language( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Languages) arg1 ).CurrentLanguage );
    }
    public static void property_set_current_language( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Client.Models.Languages) arg1 ).CurrentLanguage = (global::Zalsabex.Language)arg0.CoerceValue( arg2, typeof(global::Zalsabex.Language) );
    }
    public static void subscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Languages) arg1 ).Changed += ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
    /// <summary>
    /// Must be given the same Binding as subscribe. A delegate built for a different Binding has
    /// another target, so -= would leave the first handler attached.
    /// </summary>
    public static void unsubscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.Languages) arg1 ).Changed -= ( System.DataSourceChangedDelegate )System.Delegate.CreateDelegate( typeof(System.DataSourceChangedDelegate), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
}
