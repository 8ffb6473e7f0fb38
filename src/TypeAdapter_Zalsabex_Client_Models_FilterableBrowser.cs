/// <summary>
/// Exposes a FilterableBrowser's LoadState to the Zendazo runtime as a dynamic Value.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterableBrowser
{
	public static Zendazo.Runtime.Value property_get_load_state( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Client.Models.FilterableBrowser)target). LoadState );
	
}
