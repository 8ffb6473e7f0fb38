/// <summary>
/// Gives scripts read-only access to a Menu's items and to its flags for marked entries,
/// dynamic-image icons and icons. Each value is read from the cast receiver and wrapped through
/// MakeDynamic.
/// </summary>
public static class TypeAdapter_QuameRio_Menu
{
	public static Zendazo.Runtime.Value property_get_has_marked(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.Menu)r).property_has_marked);
	}
	public static Zendazo.Runtime.Value property_get_has_dynamicimageicon(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.Menu)r).property_has_dynamicimageicon);
	}
	public static Zendazo.Runtime.Value property_get_has_icon(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.Menu)r).property_has_icon);
	}
	public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.Menu)r).property_items);
	}
}
