/// <summary>
/// Exposes LocalizedDescriptionText to the Zendazo runtime. source_url, source, language and author
/// are read and written directly on the object, and their setters convert the incoming Value to
/// string through engine.CoerceValue. blob_title is read-only, and its value comes from a static
/// helper on brooexposure_BROKERLocalizedDescriptionText that receives the text object.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LocalizedDescriptionText
{
    /// <summary>
    /// blob_title has no setter in this class. The helper is called on every read, so this adapter
    /// keeps no copy of the title between reads.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_blob_title(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERLocalizedDescriptionText.property_get_blob_title((Zalsabex.Broker.Api.LocalizedDescriptionText)self));
    }
    
    public static Zendazo.Runtime.Value property_get_source_url(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionText)self).SourceUrl);
    }
    
    public static Zendazo.Runtime.Value property_get_source(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Source);
    }
    
    public static Zendazo.Runtime.Value property_get_language(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Language);
    }
    
    public static Zendazo.Runtime.Value property_get_author(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Author);
    }
    
    /// <summary>
    /// The (string) cast accepts null, so a null coerced value clears SourceUrl. A non-string
    /// result throws InvalidCastException and leaves SourceUrl unchanged.
    /// </summary>
    public static void property_set_source_url(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionText)self).SourceUrl = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_source(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Source = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_language(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Language = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_author(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionText)self).Author = (string)engine.CoerceValue(value, typeof(string));
    }
}
