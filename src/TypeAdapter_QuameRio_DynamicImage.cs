/// <summary>
/// Gives scripts read-only access to a DynamicImage's aspect ratio, its original and current
/// dimensions, and its image-features flag. Every getter casts the object receiver to DynamicImage,
/// which throws InvalidCastException for any other runtime type, then returns the field wrapped by
/// the binding. The class has no setters, so scripts cannot change these values through it.
/// </summary>
public static class TypeAdapter_QuameRio_DynamicImage
{
	public static Zendazo.Runtime.Value property_get_aspect_ratio(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_aspect_ratio);
	}
	/// <summary>
	/// The original height and width are separate fields from the height and width read further
	/// down, so a script sees both the source size and the current size.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_original_height(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_original_height);
	}
	public static Zendazo.Runtime.Value property_get_original_width(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_original_width);
	}
	public static Zendazo.Runtime.Value property_get_height(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_height);
	}
	public static Zendazo.Runtime.Value property_get_width(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_width);
	}
	public static Zendazo.Runtime.Value property_get_has_image_features(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DynamicImage)r).property_has_image_features);
	}
}
