/*
 * Exposes a grid cell context to scripts. Three getters return its data, index and parent wrapped
 * through MakeDynamic. A lookup returns the context's selection-click method for the runtime to
 * call by reflection.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_GridCellItemCtx
{
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridCellItemCtx)r).property_data);
	}
	public static Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridCellItemCtx)r).property_index);
	}
	public static Zendazo.Runtime.Value property_get_parent(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridCellItemCtx)r).property_parent);
	}
	/// <summary>
	/// Overload resolution is exact: the method must take a Selection followed by a string, in that
	/// order. A method whose parameters are in a different order or of different types is not
	/// found, and GetMethod then yields null inside the array.
	/// </summary>
	public static MethodBase[] method_selection_clicked()
	{
		return new MethodBase[] { typeof(QuameRio.GridCellItemCtx).GetMethod("method_selection_clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.Selection), typeof(string) }, null) };
	}
}
