/*
 * Lets the binding read a WrapPanelItemCtx's data, display, index and parent members through
 * _proxy.MakeDynamic and resolve its selection click handler. These getters read
 * property_-prefixed members, unlike the list, grid and bricks item contexts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_WrapPanelItemCtx
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanelItemCtx)(_this)).property_data);
    }
      
    public static Value property_get_display(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanelItemCtx)(_this)).property_display);
    }
      
    public static Value property_get_index(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanelItemCtx)(_this)).property_index);
    }
      
    public static Value property_get_parent(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.WrapPanelItemCtx)(_this)).property_parent);
    }
      
    /// <summary>
    /// The target here is named method_selection_clicked, not selection_clicked as in the other
    /// item contexts. It must still take a Selection then a String to be found.
    /// </summary>
    public static MethodBase[] method_selection_clicked()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.WrapPanelItemCtx).GetMethod("method_selection_clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (QuameRio.Selection), typeof (System.String)}, null);
        return methods;
    }
}
