/// <summary>
/// Gives the Zendazo runtime read-only access to eight members of NativeWebViewWidget and
/// reflection handles for two of its instance methods. Each getter reads the widget's property_*
/// member at call time and wraps it with engine.MakeDynamic. There are no setters, so the runtime
/// cannot write any of these values through this adapter. The method handles point to parameterless
/// instance methods on the widget, so the runtime must supply the widget when it invokes them.
/// </summary>
public static class TypeAdapter_QuameRio_WebView_NativeWebViewWidget
{
    /// <summary>
    /// The getter returns the value held when it is called, and nothing here keeps an earlier
    /// reading.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_content_height(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_content_height);
    }
    
    public static Zendazo.Runtime.Value property_get_content_ready(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_content_ready);
    }
    
    public static Zendazo.Runtime.Value property_get_error_active(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_error_active);
    }
    
    public static Zendazo.Runtime.Value property_get_error_text(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_error_text);
    }
    
    public static Zendazo.Runtime.Value property_get_snapshot_active(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_snapshot_active);
    }
    
    public static Zendazo.Runtime.Value property_get_snapshot_image(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_snapshot_image);
    }
    
    public static Zendazo.Runtime.Value property_get_is_ready(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_is_ready);
    }
    
    public static Zendazo.Runtime.Value property_get_current_url(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((QuameRio.WebView.NativeWebViewWidget)self).property_current_url);
    }
    
    /// <summary>
    /// The empty Type array restricts the lookup to the overload without arguments, and the flags
    /// include non-public instance methods. If there is no match, GetMethod returns null, and the
    /// array holds a single null entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_stop_playback()
    {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.WebView.NativeWebViewWidget).GetMethod("method_stop_playback", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    }
    
    /// <summary>
    /// Resolves method_hide_webview with the same parameterless, instance-only lookup as
    /// method_stop_playback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_hide_webview()
    {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.WebView.NativeWebViewWidget).GetMethod("method_hide_webview", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    }
}
