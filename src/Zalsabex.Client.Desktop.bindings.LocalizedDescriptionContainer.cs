/// <summary>
/// Binds LocalizedDescriptionContainer to the Zendazo runtime through three properties and two
/// method entries. The getters wrap values with engine.MakeDynamic, and the setters convert through
/// engine.CoerceValue. The method entries invoke nothing themselves: they return reflection handles
/// to static methods on brooexposure_BROKERLocalizedDescriptionContainer. Those methods take the
/// container as their first parameter, so the runtime must pass the target object as an explicit
/// argument when it calls them. Both methods end with an Action&lt;BrooDocument&gt; parameter that
/// the caller supplies.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LocalizedDescriptionContainer
{
    public static Zendazo.Runtime.Value property_get_selected_blob(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).SelectedBlob);
    }
    
    public static Zendazo.Runtime.Value property_get_images(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).Images);
    }
    
    public static Zendazo.Runtime.Value property_get_blobs(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).Blobs);
    }
    
    /// <summary>
    /// The coerced value must be a LocalizedDescriptionText or null. SelectedBlob is set separately
    /// from Blobs, and nothing here checks that it is one of the entries in Blobs.
    /// </summary>
    public static void property_set_selected_blob(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).SelectedBlob = (Zalsabex.Broker.Api.LocalizedDescriptionText)engine.CoerceValue(value, typeof(Zalsabex.Broker.Api.LocalizedDescriptionText));
    }
    
    /// <summary>
    /// The dictionary returned by CoerceValue is assigned to Images as it is, replacing any earlier
    /// value rather than merging keys into it.
    /// </summary>
    public static void property_set_images(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).Images = (System.Collections.Generic.IDictionary<string, Zalsabex.Broker.Api.Image>)engine.CoerceValue(value, typeof(System.Collections.Generic.IDictionary<string, Zalsabex.Broker.Api.Image>));
    }
    
    public static void property_set_blobs(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.LocalizedDescriptionContainer)self).Blobs = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LocalizedDescriptionText>)engine.CoerceValue(value, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LocalizedDescriptionText>));
    }
    
    /// <summary>
    /// The Type array picks the (container, string, string, Action&lt;BrooDocument&gt;) signature
    /// and must match the static method exactly. If nothing matches, GetMethod returns null, and
    /// the array then holds a single null entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_update_selected_blob()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERLocalizedDescriptionContainer).GetMethod("method_update_selected_blob", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[]
        {
            typeof(Zalsabex.Broker.Api.LocalizedDescriptionContainer),
            typeof(string),
            typeof(string),
            typeof(System.Action<Zalsabex.Client.Models.MarkdownConverter.BrooDocument>)
        }, null) };
    }
    
    /// <summary>
    /// Looks up the two-parameter static form (container, Action&lt;BrooDocument&gt;) with the same
    /// flags, which cover both public and non-public static methods.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_broo_document()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERLocalizedDescriptionContainer).GetMethod("method_get_broo_document", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[]
        {
            typeof(Zalsabex.Broker.Api.LocalizedDescriptionContainer),
            typeof(System.Action<Zalsabex.Client.Models.MarkdownConverter.BrooDocument>)
        }, null) };
    }
}
