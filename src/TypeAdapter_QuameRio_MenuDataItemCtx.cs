/// <summary>
/// Lets scripts read a MenuDataItemCtx's data and parent, each wrapped through MakeDynamic after
/// the receiver is cast.
/// </summary>
public static class TypeAdapter_QuameRio_MenuDataItemCtx
{
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuDataItemCtx)r).property_data);
	}
	public static Zendazo.Runtime.Value property_get_parent(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.MenuDataItemCtx)r).property_parent);
	}
}
