/*
 * Wraps ZoneDisplay's asynchronous calls: activating on a zone, deactivating, adding or removing
 * automatic zones, renaming, enabling, and turning lyrics on or off. Each wrapper forwards its
 * arguments unchanged and, when the Result arrives, passes its Status cast to string to the
 * callback. The attributes pair snake_case names with ZoneDisplay properties such as ActiveZone
 * and AutomaticZones.
 */
namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zalsabex.Broker.Api.ZoneDisplay</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.ZoneDisplay))]
	[global::Zendazo.ExposeProperty("name", "Name")]
	[global::Zendazo.ExposeProperty("type", "Type")]
	[global::Zendazo.ExposeProperty("default_name", "DefaultName")]
	[global::Zendazo.ExposeProperty("automatic_zones", "AutomaticZones")]
	[global::Zendazo.ExposeProperty("active_zone", "ActiveZone")]
	[global::Zendazo.ExposeProperty("product", "Product")]
	[global::Zendazo.ExposeProperty("is_enabled", "IsEnabled")]
	[global::Zendazo.ExposeProperty("supports_is_enabled", "SupportsIsEnabled")]
	[global::Zendazo.ExposeProperty("enable_lyrics", "EnableLyrics")]
	[global::Zendazo.ExposeProperty("supports_enable_lyrics", "SupportsEnableLyrics")]
	public static class brooexposure_BROKERZoneDisplay
	{
		/// <summary>
		/// cb is called directly inside the result callback with no null check, so every wrapper
		/// here needs a non-null cb. A null cb only fails once the reply arrives.
		/// </summary>
		public static void method_activate(this global::Zalsabex.Broker.Api.ZoneDisplay self, global::Zalsabex.Broker.Api.Zone zone, global::System.Action<global::System.String> cb)
		{
			self.Activate(zone, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		public static void method_deactivate(this global::Zalsabex.Broker.Api.ZoneDisplay self, global::System.Action<global::System.String> cb)
		{
			self.Deactivate(new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		/// <summary>
		/// The zone is handed to RemoveAutomaticZone as given. Whether it was in AutomaticZones is
		/// not checked here, and the outcome comes back only through the Status string.
		/// </summary>
		public static void method_remove_automatic_zone(this global::Zalsabex.Broker.Api.ZoneDisplay self, global::Zalsabex.Broker.Api.Zone zone, global::System.Action<global::System.String> cb)
		{
			self.RemoveAutomaticZone(zone, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		public static void method_add_automatic_zone(this global::Zalsabex.Broker.Api.ZoneDisplay self, global::Zalsabex.Broker.Api.Zone zone, global::System.Action<global::System.String> cb)
		{
			self.AddAutomaticZone(zone, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		/// <summary>
		/// The name is passed on as given, with no trimming or empty check in this wrapper.
		/// </summary>
		public static void method_set_name(this global::Zalsabex.Broker.Api.ZoneDisplay self, System.String name, global::System.Action<global::System.String> cb)
		{
			self.SetName(name, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		/// <summary>
		/// Both Boolean setters send the flag straight through. Callers learn whether it took
		/// effect only from the Status string given to cb.
		/// </summary>
		public static void method_set_is_enabled(this global::Zalsabex.Broker.Api.ZoneDisplay self, System.Boolean is_enabled, global::System.Action<global::System.String> cb)
		{
			self.SetIsEnabled(is_enabled, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
		public static void method_set_enable_lyrics(this global::Zalsabex.Broker.Api.ZoneDisplay self, System.Boolean enable_lyrics, global::System.Action<global::System.String> cb)
		{
			self.SetEnableLyrics(enable_lyrics, new global::Base.ResultCallback((global::Base.Result result) => {
				cb((global::System.String)result.Status);
			}));
		}
	}
}
