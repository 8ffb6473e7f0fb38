/// <summary>
/// Lets scripts read the state and the image carried by an image-action event-args object nested in
/// DynamicImageWidget. Both getters cast the receiver and wrap the field through MakeDynamic.
/// </summary>
public static class TypeAdapter_QuameRio_DynamicImageWidget_p_imageactioneventargs
{
	public static Zendazo.Runtime.Value property_get_state(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImageWidget.imageactioneventargs)r).property_state);
	}
	public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImageWidget.imageactioneventargs)r).property_image);
	}
}
