/*
 * Forwards a script subscript read to the settings object's subscript_get, coercing the key to
 * string and wrapping the result with MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_ExtensionSettings
{
    public static Value subscript_get (Binding binding, object arg__, Value arg_)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ExtensionSettings)(arg__)).subscript_get ((string)(binding.CoerceValue (arg_, typeof (string)))));
    }
}
