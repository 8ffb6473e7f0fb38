/*
 * Read-only bridge for WordlistWidget.wordlistclickeventargs: each getter casts _this to that
 * nested type and returns its region or data through _proxy.MakeDynamic.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_WordlistWidget_p_wordlistclickeventargs
{
    public static Value property_get_region(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WordlistWidget.wordlistclickeventargs)(_this)).property_region);
    }
      
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WordlistWidget.wordlistclickeventargs)(_this)).property_data);
    }
}
