/*
 * Adds a convenience-switch method to SourceControl that calls ConvenienceSwitch and, when the
 * result arrives, hands the Status cast to string to cb. cb is called without a null check, so it
 * must be supplied. Standby and status members are paired through the attributes.
 */
namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zalsabex.Broker.Api.SourceControl</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.SourceControl))]
	[global::Zendazo.ExposeMethod("standby", "Standby")]
	[global::Zendazo.ExposeMethod("toggle_standby", "ToggleStandby")]
	[global::Zendazo.ExposeProperty("status", "Status")]
	[global::Zendazo.ExposeProperty("display_name", "DisplayName")]
	[global::Zendazo.ExposeProperty("supports_standby", "SupportsStandby")]
	public static class brooexposure_BROKERSourceControl
	{
		public static void method_convenience_switch(this global::Zalsabex.Broker.Api.SourceControl o, global::System.Action<global::System.String> cb)
		{
			o.ConvenienceSwitch(new global::Base.ResultCallback((global::Base.Result res) => {
				cb((global::System.String)res.Status);
			}));
		}
	}
}
