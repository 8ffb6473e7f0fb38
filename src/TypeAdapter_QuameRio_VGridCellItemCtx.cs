/*
 * Gives the binding read access to a VGridCellItemCtx's data, index and parent fields and a
 * reflection handle on its selection_clicked method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_VGridCellItemCtx
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VGridCellItemCtx)(_this)).data);
    }
      
    public static Value property_get_index(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VGridCellItemCtx)(_this)).index);
    }
      
    public static Value property_get_parent(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VGridCellItemCtx)(_this)).parent);
    }
      
    /// <summary>
    /// The lookup is by name plus the exact (Selection, String) parameter list, public or
    /// non-public, instance only. A static method of that name would not be found.
    /// </summary>
    public static MethodBase[] method_selection_clicked()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.VGridCellItemCtx).GetMethod("selection_clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (QuameRio.Selection), typeof (System.String)}, null);
        return methods;
    }
}
