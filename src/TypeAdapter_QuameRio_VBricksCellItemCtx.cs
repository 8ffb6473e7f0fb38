/*
 * Lets the binding read a VBricksCellItemCtx's data, index and parent fields, each wrapped by
 * _proxy.MakeDynamic, and resolve its selection_clicked method for invocation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_VBricksCellItemCtx
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VBricksCellItemCtx)(_this)).data);
    }
      
    public static Value property_get_index(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VBricksCellItemCtx)(_this)).index);
    }
      
    public static Value property_get_parent(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VBricksCellItemCtx)(_this)).parent);
    }
      
    /// <summary>
    /// Matches only an instance selection_clicked taking a Selection followed by a String, in that
    /// order. Any other parameter order or count leaves the array's single entry null.
    /// </summary>
    public static MethodBase[] method_selection_clicked()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.VBricksCellItemCtx).GetMethod("selection_clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (QuameRio.Selection), typeof (System.String)}, null);
        return methods;
    }
}
