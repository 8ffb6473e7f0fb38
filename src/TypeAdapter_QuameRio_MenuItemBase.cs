/*
 * Exposes a MenuItemBase to scripts. There are thirteen read-only getters for its state, content,
 * icons, type, caps flag and identifiers, plus a lookup of its click-firing method. Every getter
 * casts the untyped receiver to MenuItemBase and returns the field wrapped by the binding. No
 * setters are present, so scripts change nothing through property assignment here.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_MenuItemBase
{
	/// <summary>
	/// The is-checked-item flag and the checked flag are two separate fields, each read as stored.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_checked_item(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_is_checked_item);
	}
	public static Zendazo.Runtime.Value property_get_checked(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_checked);
	}
	public static Zendazo.Runtime.Value property_get_marked(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_marked);
	}
	/// <summary>
	/// The sensitive and visible flags are two separate fields; each getter returns one of them
	/// unchanged.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_sensitive(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_sensitive);
	}
	public static Zendazo.Runtime.Value property_get_visible(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_visible);
	}
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_data);
	}
	public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_text);
	}
	/// <summary>
	/// The dynamic-image icon and the plain icon are read from separate fields. Menu separately
	/// exposes whether any item has either kind.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_dynamicimageicon(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_dynamicimageicon);
	}
	public static Zendazo.Runtime.Value property_get_icon(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_icon);
	}
	public static Zendazo.Runtime.Value property_get_item_type(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_item_type);
	}
	public static Zendazo.Runtime.Value property_get_allcaps(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_allcaps);
	}
	/// <summary>
	/// The analytics and automation identifiers are returned as stored, wrapped like every other
	/// field.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_analyticsid(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_analyticsid);
	}
	public static Zendazo.Runtime.Value property_get_automationid(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuItemBase)r).property_automationid);
	}
	/// <summary>
	/// This matches only the parameterless method_fire_click on MenuItemBase, public or non-public.
	/// It returns a one-element array, and the slot holds null if that method is not found.
	/// </summary>
	public static MethodBase[] method_fire_click()
	{
		return new MethodBase[] { typeof(QuameRio.MenuItemBase).GetMethod("method_fire_click", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
