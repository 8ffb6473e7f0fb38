/*
 * Adapts a ListDataSource of MenuItemBase for scripts: count, index lookup, integer subscripting,
 * and attaching or detaching the binding's Handler1 on the Changed event. The shape matches the
 * DropDownItemBase adapter, with only the element type changed in every cast and lookup.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_MenuItemBase_l
{
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.MenuItemBase>)r).property_count);
	}
	/// <summary>
	/// The public name method_index_of is mapped to the constmethod_index_of member, just as the
	/// next lookup is, and it takes one MenuItemBase argument.
	/// </summary>
	public static MethodBase[] method_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.MenuItemBase>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.MenuItemBase) }, null) };
	}
	public static MethodBase[] constmethod_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.MenuItemBase>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.MenuItemBase) }, null) };
	}
	/// <summary>
	/// For example, a script index of 0 is converted with CoerceValue to int 0, and the first
	/// element returned by subscript_get is wrapped for the script.
	/// </summary>
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value arg0)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.MenuItemBase>)r).subscript_get((int)b.CoerceValue(arg0, typeof(int))));
	}
	/// <summary>
	/// This adds Handler1 of binding b to the Changed event, once per call.
	/// </summary>
	public static void subscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.MenuItemBase>)r).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
	/// <summary>
	/// This removes one Handler1 entry for the same binding b. It matches because the new delegate
	/// has the same target and method as the one subscribe added.
	/// </summary>
	public static void unsubscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.MenuItemBase>)r).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
}
