/// <summary>
/// Exposes MessageTemplate to the Zendazo runtime. key is readable and writable as a string.
/// template_data is read-only and is computed by a static helper on
/// brooexposure_BROKERMessageTemplate that takes the template as its argument.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MessageTemplate
{
    public static Zendazo.Runtime.Value property_get_template_data(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERMessageTemplate.property_get_template_data((Zalsabex.Broker.Api.MessageTemplate)self));
    }
    
    public static Zendazo.Runtime.Value property_get_key(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MessageTemplate)self).Key);
    }
    
    public static void property_set_key(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MessageTemplate)self).Key = (string)engine.CoerceValue(value, typeof(string));
    }
}
