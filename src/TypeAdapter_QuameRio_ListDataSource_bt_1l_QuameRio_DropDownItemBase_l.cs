/*
 * Adapts a ListDataSource of DropDownItemBase for scripts. It offers a count getter, index lookup,
 * integer subscripting, and subscription to the source's Changed event. The subscribe and
 * unsubscribe methods attach and detach the binding's Handler1 method. Callers therefore pair them
 * so that the binding stops receiving change notifications.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_DropDownItemBase_l
{
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DropDownItemBase>)r).property_count);
	}
	/// <summary>
	/// Both this lookup and the one below resolve to the single constmethod_index_of method, so a
	/// script call through either name reaches the same implementation.
	/// </summary>
	public static MethodBase[] method_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.DropDownItemBase>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.DropDownItemBase) }, null) };
	}
	public static MethodBase[] constmethod_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.DropDownItemBase>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.DropDownItemBase) }, null) };
	}
	/// <summary>
	/// The script index is converted with CoerceValue to int and passed to subscript_get, and the
	/// element returned is wrapped. For example, a script value of 2 becomes subscript_get(2).
	/// </summary>
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value arg0)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DropDownItemBase>)r).subscript_get((int)b.CoerceValue(arg0, typeof(int))));
	}
	/// <summary>
	/// This builds a DataSourceChangedDelegate bound to the Binding instance b, targeting its
	/// Handler1(object) method. The method can be public or non-public. Each call adds one more
	/// handler, so two subscribes without an unsubscribe add the same handler twice.
	/// </summary>
	public static void subscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.DropDownItemBase>)r).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
	/// <summary>
	/// A freshly created delegate still removes the one added by subscribe, because delegates with
	/// the same target and method compare equal. One call removes one matching entry.
	/// </summary>
	public static void unsubscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.DropDownItemBase>)r).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
}
