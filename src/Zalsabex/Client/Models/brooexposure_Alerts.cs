/*
 * Exposes Alerts members under snake_case names through Zendazo and lets a callback hear about
 * added and dismissed alerts.
 */
namespace Zalsabex.Client.Models
{
	[Zendazo.Extension( typeof( Alerts ) )]
	[Zendazo.ExposeMethod( "generate", "Generate" )]
	[Zendazo.ExposeProperty( "count", "Count" )]
	[Zendazo.ExposeProperty( "current_dwell_ms", "CurrentDwellMs" )]
	[Zendazo.ExposeMethod( "dismiss_alert", "DismissAlert" )]
	public static class brooexposure_Alerts
	{
		public delegate void AlertHandler( Alert a );
		public static void method_set_new_alert_handler( Alerts o, AlertHandler cb )
		{
			// Each call adds another subscription that is never removed. The wrapper drops the
			// Alerts argument and passes only the alert to the callback.
			o.AlertAdded += delegate( Alerts _, Alert a ) { cb( a ); };
		}

		public static void method_set_dismissed_alert_handler( Alerts o, AlertHandler cb )
		{
			o.AlertDismissed += delegate( Alerts _, Alert a ) { cb( a ); };
		}
	}
}
