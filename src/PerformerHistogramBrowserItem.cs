/// <summary>
/// Connects a Zendazo.Runtime.Binding to the Changed event of a client DetailsBrowser closed over
/// the performer histogram types. The event's delegate is an Action of the client
/// PerformerHistogramBrowser, which is the first type argument, not the DetailsBrowser itself. The
/// handler is the binding's Handler1(object).
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_PerformerHistogramBrowser_c_Zalsabex_Broker_Api_PerformerHistogramBrowser_c_Zalsabex_Broker_Api_HistogramBrowserItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l_c_Zalsabex_Client_Models_PerformerHistogramBrowserItem_l
{
	/// <summary>
	/// Casts the target to the DetailsBrowser type and adds Handler1, bound to this binding, to
	/// Changed. CreateDelegate accepts Handler1's object parameter for the
	/// Action&lt;PerformerHistogramBrowser&gt; signature.
	/// </summary>
	public static void subscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerHistogramBrowser, Zalsabex.Broker.Api.PerformerHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>, Zalsabex.Client.Models.PerformerHistogramBrowserItem>)target). Changed += (System.Action<Zalsabex.Client.Models.PerformerHistogramBrowser>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.PerformerHistogramBrowser>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

	/// <summary>
	/// Rebuilds the same delegate and removes it. This detaches the earlier handler because
	/// delegates with equal target and method compare equal.
	/// </summary>
	public static void unsubscribe( Zendazo.Runtime.Binding binding, object target )
		=> ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerHistogramBrowser, Zalsabex.Broker.Api.PerformerHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>, Zalsabex.Client.Models.PerformerHistogramBrowserItem>)target). Changed -= (System.Action<Zalsabex.Client.Models.PerformerHistogramBrowser>)System.Delegate. CreateDelegate( typeof(System.Action<Zalsabex.Client.Models.PerformerHistogramBrowser>), binding, typeof(Zendazo.Runtime.Binding). GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null) );

}
