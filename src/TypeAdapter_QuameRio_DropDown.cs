/*
 * Exposes a DropDown to the script runtime. Two getters cast the untyped receiver to DropDown and
 * hand its items or its selected item to the binding's MakeDynamic. A third member returns the
 * DropDown's select-item method, found by reflection, for the runtime to invoke.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_DropDown
{
	public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DropDown)r).property_items);
	}
	public static Zendazo.Runtime.Value property_get_selected_item(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DropDown)r).property_selected_item);
	}
	/// <summary>
	/// The lookup needs an instance method named method_on_select_item with exactly one
	/// DropDownItemBase parameter, public or non-public. Type.GetMethod returns null when nothing
	/// matches, and that null is still placed in the one-element array.
	/// </summary>
	public static MethodBase[] method_on_select_item()
	{
		return new MethodBase[] { typeof(QuameRio.DropDown).GetMethod("method_on_select_item", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.DropDownItemBase) }, null) };
	}
}
