/// <summary>
/// Gives scripts read-only access to a DropDownDataItemCtx. Each getter casts the receiver and
/// passes its data or its parent through MakeDynamic.
/// </summary>
public static class TypeAdapter_QuameRio_DropDownDataItemCtx
{
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DropDownDataItemCtx)r).property_data);
	}
	public static Zendazo.Runtime.Value property_get_parent(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DropDownDataItemCtx)r).property_parent);
	}
}
