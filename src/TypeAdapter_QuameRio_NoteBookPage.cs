/// <summary>
/// Gives scripts read-only access to a NoteBookPage's widget, automation identifier, visibility,
/// data, title and caps flag. Each getter casts the untyped receiver to NoteBookPage and wraps the
/// field through MakeDynamic. The class has no setters and no method lookups.
/// </summary>
public static class TypeAdapter_QuameRio_NoteBookPage
{
	public static Zendazo.Runtime.Value property_get_widget(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_widget);
	}
	public static Zendazo.Runtime.Value property_get_automationid(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_automationid);
	}
	public static Zendazo.Runtime.Value property_get_visible(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_visible);
	}
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_data);
	}
	public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_title);
	}
	public static Zendazo.Runtime.Value property_get_allcaps(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.NoteBookPage)r).property_allcaps);
	}
}
