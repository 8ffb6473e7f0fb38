/*
 * Raises the internal LayeringChanged event whenever the visibility callback reports a non-null
 * layer; a null layer raises nothing.
 */
using System;
using Zendazo;

namespace QuameRio.WebView;

public class WebViewHost : ScriptObject
{
    internal event Action LayeringChanged;

    internal void NotifyLayeringChanged() => LayeringChanged?.Invoke();

    public void method_layer_visibility_changed(Widget layer, bool visible)
    {
        if (layer != null)
            NotifyLayeringChanged();
    }
}
