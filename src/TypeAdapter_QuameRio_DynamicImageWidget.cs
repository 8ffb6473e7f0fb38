/// <summary>
/// Exposes a DynamicImageWidget's dynamic image, its load state and its image to scripts as
/// read-only values, each wrapped through MakeDynamic after the receiver is cast.
/// </summary>
public static class TypeAdapter_QuameRio_DynamicImageWidget
{
	public static Zendazo.Runtime.Value property_get_dynamic_image(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImageWidget)r).property_dynamic_image);
	}
	public static Zendazo.Runtime.Value property_get_loadstate(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImageWidget)r).property_loadstate);
	}
	public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImageWidget)r).property_image);
	}
}
