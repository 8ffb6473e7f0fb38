/*
 * Bridges a VListRowItemCtx to the binding: three getters expose its data, index and parent
 * fields, and one accessor resolves selection_clicked.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_VListRowItemCtx
{
    public static Value property_get_data(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VListRowItemCtx)(_this)).data);
    }
      
    public static Value property_get_index(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VListRowItemCtx)(_this)).index);
    }
      
    public static Value property_get_parent(Binding _proxy, object _this)
    {
        return _proxy.MakeDynamic(((QuameRio.VListRowItemCtx)(_this)).parent);
    }
      
    /// <summary>
    /// Renaming selection_clicked or changing its parameter types makes this lookup return a
    /// one-element array holding null.
    /// </summary>
    public static MethodBase[] method_selection_clicked()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.VListRowItemCtx).GetMethod("selection_clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (QuameRio.Selection), typeof (System.String)}, null);
        return methods;
    }
}
