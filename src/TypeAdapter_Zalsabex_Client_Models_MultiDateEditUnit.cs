/*
 * Wraps MultiDateEditUnit's is_valid for the Zendazo runtime; no other member is exposed here.
 */
using QuameRio;

public static class TypeAdapter_Zalsabex_Client_Models_MultiDateEditUnit
{
	public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding binding, object obj)
	{
		return binding.MakeDynamic(((Zalsabex.Client.Models.MultiDateEditUnit)obj).property_is_valid);
	}

}
