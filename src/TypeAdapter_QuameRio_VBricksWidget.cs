/*
 * Read-only accessor that returns a VBricksWidget's data field through _proxy.MakeDynamic.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_VBricksWidget
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VBricksWidget)(_this)).data);
    }
}
