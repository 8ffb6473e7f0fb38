/// <summary>
/// Exposes the Tag, Native and Name strings of MetadataLanguage to the Zendazo runtime, each with a
/// getter and a setter. Getters wrap the value with engine.MakeDynamic, and setters convert the
/// incoming Value to string with engine.CoerceValue before assigning it.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MetadataLanguage
{
    public static Zendazo.Runtime.Value property_get_tag(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataLanguage)self).Tag);
    }
    
    public static Zendazo.Runtime.Value property_get_native(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataLanguage)self).Native);
    }
    
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataLanguage)self).Name);
    }
    
    /// <summary>
    /// A null coerced value passes the string cast and clears Tag. Any other non-string result
    /// throws InvalidCastException and leaves Tag unchanged.
    /// </summary>
    public static void property_set_tag(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataLanguage)self).Tag = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_native(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataLanguage)self).Native = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_name(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataLanguage)self).Name = (string)engine.CoerceValue(value, typeof(string));
    }
}
