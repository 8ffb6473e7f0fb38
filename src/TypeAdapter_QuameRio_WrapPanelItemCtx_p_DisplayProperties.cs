/*
 * Returns the index held by a WrapPanelItemCtx.DisplayProperties through _proxy.MakeDynamic;
 * read-only.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_WrapPanelItemCtx_p_DisplayProperties
{
    public static Value property_get_index(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanelItemCtx.DisplayProperties)(_this)).property_index);
    }
}
