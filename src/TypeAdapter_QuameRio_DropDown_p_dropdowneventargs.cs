/// <summary>
/// Lets scripts read the data carried by a DropDown event-args object, wrapped through MakeDynamic.
/// </summary>
public static class TypeAdapter_QuameRio_DropDown_p_dropdowneventargs
{
	public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.DropDown.dropdowneventargs)r).property_data);
	}
}
