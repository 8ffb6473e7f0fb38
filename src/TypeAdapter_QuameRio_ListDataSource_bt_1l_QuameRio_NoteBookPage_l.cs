/*
 * Adapts a ListDataSource of NoteBookPage for scripts: count, index lookup, integer subscripting,
 * and Changed-event subscription routed to the binding's Handler1. It mirrors the other
 * ListDataSource adapters, with NoteBookPage as the element type.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_NoteBookPage_l
{
	public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.NoteBookPage>)r).property_count);
	}
	/// <summary>
	/// As in the other list adapters, both index-of entries resolve to constmethod_index_of,
	/// matched by a single NoteBookPage parameter.
	/// </summary>
	public static MethodBase[] method_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.NoteBookPage>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.NoteBookPage) }, null) };
	}
	public static MethodBase[] constmethod_index_of()
	{
		return new MethodBase[] { typeof(QuameRio.ListDataSource<QuameRio.NoteBookPage>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.NoteBookPage) }, null) };
	}
	/// <summary>
	/// The subscript argument goes through CoerceValue to int before indexing, so a script index of
	/// 3 fetches subscript_get(3).
	/// </summary>
	public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value arg0)
	{
		return b.MakeDynamic(((QuameRio.ListDataSource<QuameRio.NoteBookPage>)r).subscript_get((int)b.CoerceValue(arg0, typeof(int))));
	}
	/// <summary>
	/// Each call attaches one more Handler1 delegate bound to b, so subscribing twice means each
	/// change is delivered twice.
	/// </summary>
	public static void subscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.NoteBookPage>)r).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
	/// <summary>
	/// This detaches one Handler1 delegate for b, relying on delegate equality by target and method
	/// rather than on the exact instance added earlier.
	/// </summary>
	public static void unsubscribe(Zendazo.Runtime.Binding b, object r)
	{
		((QuameRio.ListDataSource<QuameRio.NoteBookPage>)r).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
	}
}
