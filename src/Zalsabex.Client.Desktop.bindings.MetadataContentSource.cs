/// <summary>
/// Exposes the four string properties of MetadataContentSource (SourceName, LanguageTag,
/// LanguageName, DisplayName) to the Zendazo runtime, each with a getter and a setter. Getters wrap
/// the current value with engine.MakeDynamic, and setters convert the incoming Value with
/// engine.CoerceValue before assigning it. The runtime names are snake_case forms of the property
/// names.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MetadataContentSource
{
    /// <summary>
    /// A self that is not a MetadataContentSource makes the cast throw InvalidCastException, and a
    /// null self throws NullReferenceException. This holds for each accessor in this class.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_source_name(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataContentSource)self).SourceName);
    }
    
    public static Zendazo.Runtime.Value property_get_language_tag(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataContentSource)self).LanguageTag);
    }
    
    public static Zendazo.Runtime.Value property_get_language_name(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataContentSource)self).LanguageName);
    }
    
    public static Zendazo.Runtime.Value property_get_display_name(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.MetadataContentSource)self).DisplayName);
    }
    
    /// <summary>
    /// The (string) cast lets a null coerced value through, which clears SourceName. A non-string
    /// result throws before the assignment.
    /// </summary>
    public static void property_set_source_name(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataContentSource)self).SourceName = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_language_tag(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataContentSource)self).LanguageTag = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_language_name(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataContentSource)self).LanguageName = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_display_name(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.MetadataContentSource)self).DisplayName = (string)engine.CoerceValue(value, typeof(string));
    }
}
