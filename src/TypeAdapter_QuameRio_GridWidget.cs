/*
 * Adapts GridWidget for scripts. Getters expose the scroll position, scroll index and data; a
 * single setter lets scripts write the scroll position. A set of lookups returns the widget's
 * scroll methods through reflection. The setter and the lookups touch the same widget, so a script
 * can move the grid either by assigning the position or by invoking one of these methods.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_GridWidget
{
	public static Zendazo.Runtime.Value property_get_scroll_position(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridWidget)r).property_scroll_position);
	}
	public static Zendazo.Runtime.Value property_get_scroll_index(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridWidget)r).property_scroll_index);
	}
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.GridWidget)r).property_data);
	}
	/// <summary>
	/// The scroll position is the only member here that scripts may write. The incoming script
	/// value is converted with CoerceValue to float, cast to float and stored on the widget. Scroll
	/// index and data have getters only.
	/// </summary>
	public static void property_set_scroll_position(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value value)
	{
		((QuameRio.GridWidget)r).property_scroll_position = (float)b.CoerceValue(value, typeof(float));
	}
	/// <summary>
	/// This finds the instance overload that takes one int. A call with a float argument would need
	/// the method_scroll_by lookup below instead.
	/// </summary>
	public static MethodBase[] method_scroll_to_index()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_to_index", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null) };
	}
	public static MethodBase[] method_scroll_by()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_by", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(float) }, null) };
	}
	/// <summary>
	/// The page-up, page-down, to-end and to-start lookups each pass an empty Type array, so only
	/// their parameterless overloads are matched.
	/// </summary>
	public static MethodBase[] method_scroll_page_up()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_page_up", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
	public static MethodBase[] method_scroll_page_down()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_page_down", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
	public static MethodBase[] method_scroll_to_end()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_to_end", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
	public static MethodBase[] method_scroll_to_start()
	{
		return new MethodBase[] { typeof(QuameRio.GridWidget).GetMethod("method_scroll_to_start", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
