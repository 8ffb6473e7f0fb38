/// <summary>
/// Gives the Zendazo runtime a reflection handle for the instance method
/// method_layer_visibility_changed on WebViewHost, selected by its (Widget, bool) parameter list.
/// </summary>
public static class TypeAdapter_QuameRio_WebView_WebViewHost
{
    public static System.Reflection.MethodBase[] method_layer_visibility_changed()
    {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.WebView.WebViewHost).GetMethod("method_layer_visibility_changed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]
        {
            typeof(QuameRio.Widget),
            typeof(bool)
        }, null) };
    }
}
