/*
 * Exposes a WrapPanel's data and display members read-only, each cast from _this and wrapped by
 * _proxy.MakeDynamic.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_WrapPanel
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanel)(_this)).property_data);
    }
      
    public static Value property_get_display(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanel)(_this)).property_display);
    }
}
