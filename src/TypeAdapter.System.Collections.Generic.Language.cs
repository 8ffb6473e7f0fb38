/*
 * Exposes the five properties of Zalsabex.Language (Tag, KeyName, DisplayNativeName, DisplayName,
 * Beta) to the Zendazo binding layer as static getter and setter pairs. Each getter casts the
 * target object and hands the property value to arg0.MakeDynamic. Each setter passes the incoming
 * Value through arg0.CoerceValue with the target's CLR type and then casts the result back. A
 * target of any other type throws InvalidCastException at the cast.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Language
{
    public static Value property_get_tag( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Language) arg1 ).Tag );
    }
    public static Value property_get_key_name( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Language) arg1 ).KeyName );
    }
    public static Value property_get_display_native_name( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Language) arg1 ).DisplayNativeName );
    }
    public static Value property_get_display_name( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Language) arg1 ).DisplayName );
    }
    public static Value property_get_beta( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Language) arg1 ).Beta );
    }
    public static void property_set_tag( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Language) arg1 ).Tag = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
    public static void property_set_key_name( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Language) arg1 ).KeyName = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
    public static void property_set_display_native_name( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Language) arg1 ).DisplayNativeName = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
    public static void property_set_display_name( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Language) arg1 ).DisplayName = (string)arg0.CoerceValue( arg2, typeof(string) );
    }
    /// <summary>
    /// Beta is a bool, so this cast is an unbox: a null coercion result throws
    /// NullReferenceException here, whereas the string setters above accept null.
    /// </summary>
    public static void property_set_beta( Binding arg0, object arg1, Value arg2 )
    {
        ( ( global::Zalsabex.Language) arg1 ).Beta = (System.Boolean)arg0.CoerceValue( arg2, typeof(System.Boolean) );
    }
}
