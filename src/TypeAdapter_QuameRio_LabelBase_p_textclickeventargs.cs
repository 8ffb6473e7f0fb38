/*
 * Read-only bridge for LabelBase.textclickeventargs: each getter casts _this to that nested type
 * and returns its data or region through _proxy.MakeDynamic.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_LabelBase_p_textclickeventargs
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.LabelBase.textclickeventargs)(_this)).property_data);
    }
      
    public static Value property_get_region(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.LabelBase.textclickeventargs)(_this)).property_region);
    }
}
