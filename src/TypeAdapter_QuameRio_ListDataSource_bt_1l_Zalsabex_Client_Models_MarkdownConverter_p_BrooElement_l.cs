/*
 * Adapts a ListDataSource of BrooElement for the script binding layer. The count and indexed reads
 * pass straight through MakeDynamic. The index_of entry points return reflected MethodBase arrays
 * for the runtime to invoke. subscribe and unsubscribe attach or detach the binding's Handler1
 * method on the list's Changed event, and unsubscribe removes only what subscribe added for the
 * same binding and object.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Client.Models;
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_MarkdownConverter_p_BrooElement_l
{
    public static Value property_get_count(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>)boxedThis).property_count);
    }
    /// <summary>
    /// Returns one candidate: the instance constmethod_index_of that takes a single BrooElement,
    /// found whether public or not. GetMethod leaves that slot null if no such overload exists.
    /// </summary>
    public static MethodBase[] method_index_of()
    {
	Type typeof_this = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.MarkdownConverter.BrooElement) }, null);
	return methods;
    }
    /// <summary>
    /// Does the same lookup as method_index_of, so both script names resolve to the one
    /// constmethod_index_of overload.
    /// </summary>
    public static MethodBase[] constmethod_index_of()
    {
	Type typeof_this = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.MarkdownConverter.BrooElement) }, null);
	return methods;
    }
    /// <summary>
    /// The script index is coerced to Int32 before the list's own subscript_get runs, so a value
    /// that coerces to 2 reads position 2; no range check is made here.
    /// </summary>
    public static Value subscript_get(Binding binding, object boxedThis, Value index)
    {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>)boxedThis).subscript_get((Int32)binding.CoerceValue(index, typeof(Int32))));
    }
    /// <summary>
    /// Creates a DataSourceChangedDelegate bound to this binding instance and its Handler1(object)
    /// method, so each Changed raise calls back into this binding.
    /// </summary>
    public static void subscribe(Binding binding, object boxedThis)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>)boxedThis).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// A freshly created delegate can be used for removal because delegates with the same target
    /// and method compare equal.
    /// </summary>
    public static void unsubscribe(Binding binding, object boxedThis)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.MarkdownConverter.BrooElement>)boxedThis).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
