/// <summary>
/// Exposes five members of webviewerroreventargs (url, fault, detail, headline, text) to the
/// Zendazo runtime as read-only getters. Each getter casts self and wraps the matching property_*
/// member with engine.MakeDynamic, and there are no setters.
/// </summary>
public static class TypeAdapter_QuameRio_WebView_webviewerroreventargs
{
    /// <summary>
    /// A self of any other type makes the cast throw InvalidCastException. The same holds for the
    /// other getters in this class.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_url(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.webviewerroreventargs)self).property_url);
    }
    
    public static Zendazo.Runtime.Value property_get_fault(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.webviewerroreventargs)self).property_fault);
    }
    
    public static Zendazo.Runtime.Value property_get_detail(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.webviewerroreventargs)self).property_detail);
    }
    
    public static Zendazo.Runtime.Value property_get_headline(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.webviewerroreventargs)self).property_headline);
    }
    
    public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.webviewerroreventargs)self).property_text);
    }
}
