/*
 * Gives scripts read and write access to a Description's Text and Author strings. Before each
 * assignment, the incoming Value is converted to string with binding.CoerceValue.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Description
{
    public static Value property_get_text(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Description)arg0 ).Text ));
    }
    /// <summary>
    /// A null result from CoerceValue passes the string cast and is assigned as null.
    /// </summary>
    public static void property_set_text(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.Description)arg0 ).Text = (string)binding.CoerceValue(arg1, typeof(string));
    }
    public static Value property_get_author(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Description)arg0 ).Author ));
    }
    public static void property_set_author(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.Description)arg0 ).Author = (string)binding.CoerceValue(arg1, typeof(string));
    }
}
