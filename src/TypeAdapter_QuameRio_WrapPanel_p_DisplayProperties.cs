/*
 * Read-only accessor for the count of a WrapPanel.DisplayProperties, wrapped by
 * _proxy.MakeDynamic.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_WrapPanel_p_DisplayProperties
{
    public static Value property_get_count(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanel.DisplayProperties)(_this)).property_count);
    }
}
