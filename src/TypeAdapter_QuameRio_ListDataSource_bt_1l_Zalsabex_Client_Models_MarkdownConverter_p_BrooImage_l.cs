/*
 * Exposes a ListDataSource of BrooImage to scripts with the same shape as the BrooElement list
 * adapter. count and integer subscripts are read and wrapped by MakeDynamic. Both index_of names
 * resolve by reflection to constmethod_index_of taking a BrooImage. The binding's Handler1 is
 * hooked to the list's Changed event and later unhooked, which requires the same binding and
 * object in both calls.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Client.Models;
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_MarkdownConverter_p_BrooImage_l
{
    public static Value property_get_count(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>)boxedThis).property_count);
    }
    /// <summary>
    /// Looks up the one instance constmethod_index_of whose only parameter is BrooImage, including
    /// non-public members. The slot is null when that exact signature is absent.
    /// </summary>
    public static MethodBase[] method_index_of()
    {
	Type typeof_this = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.MarkdownConverter.BrooImage) }, null);
	return methods;
    }
    /// <summary>
    /// Identical lookup to method_index_of, so the plain and const script names reach the same
    /// overload.
    /// </summary>
    public static MethodBase[] constmethod_index_of()
    {
	Type typeof_this = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.MarkdownConverter.BrooImage) }, null);
	return methods;
    }
    /// <summary>
    /// Coerces the script value to Int32 and forwards it to the list's subscript_get; out-of-range
    /// handling, if any, is up to that method.
    /// </summary>
    public static Value subscript_get(Binding binding, object boxedThis, Value index)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>)boxedThis).subscript_get((Int32)binding.CoerceValue(index, typeof(Int32))));
    }
    /// <summary>
    /// The delegate is bound to this binding, so the list notifies this binding and no other
    /// through Handler1.
    /// </summary>
    public static void subscribe(Binding binding, object boxedThis)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>)boxedThis).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// The new delegate matches the one subscribe added because it has the same target and method,
    /// so -= detaches it.
    /// </summary>
    public static void unsubscribe(Binding binding, object boxedThis)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooImage>)boxedThis).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
