/*
 * Lets scripts read and write the Format of an AuxFileDocumentProperties. Before assigning, the
 * setter converts the incoming Value to DocumentFormat through CoerceValue.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_AuxFileDocumentProperties
{
    public static Value property_get_format(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileDocumentProperties)arg0 ).Format ));
    }
    public static void property_set_format(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileDocumentProperties)arg0 ).Format = (Zalsabex.Broker.Api.DocumentFormat)binding.CoerceValue(arg1, typeof(Zalsabex.Broker.Api.DocumentFormat));
    }
}
