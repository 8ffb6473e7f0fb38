/*
 * Returns the data field of a VGridWidget wrapped by _proxy.MakeDynamic; no setter is defined.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_VGridWidget
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VGridWidget)(_this)).data);
    }
}
