/*
 * Adds members to Zones that read CurrentZone and Essentials, pass a media key to TakeMediaKey and
 * return its Boolean answer, and write a chosen zone. The attributes pair snake_case names with
 * Zones properties such as HasUserSelectedZone and the platform volume flags.
 */
namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zones</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Client.Models.Zones))]
	[global::Zendazo.ExposeProperty("has_user_selected_zone", "HasUserSelectedZone")]
	[global::Zendazo.ExposeProperty("supports_platform_nowplaying", "SupportsPlatformNowPlaying")]
	[global::Zendazo.ExposeProperty("enable_platform_nowplaying", "EnablePlatformNowPlaying")]
	[global::Zendazo.ExposeProperty("supports_platform_background_volume", "SupportsPlatformBackgroundVolume")]
	[global::Zendazo.ExposeProperty("enable_platform_background_volume", "EnablePlatformBackgroundVolume")]
	[global::Zendazo.ExposeProperty("enable_platform_volume", "EnablePlatformVolume")]
	[global::Zendazo.ExposeProperty("enable_platform_background_volume", "EnablePlatformBackgroundVolume")]
	public static class brooexposure_Zones
	{
		public static global::Zalsabex.Broker.Api.Zone property_get_current_zone(this global::Zalsabex.Client.Models.Zones z)
		{
			return z.CurrentZone;
		}

		public static global::Zalsabex.Client.EssentialsZone property_get_essentials(this global::Zalsabex.Client.Models.Zones z)
		{
			return z.Essentials;
		}

		public static System.Boolean method_take_media_key(this global::Zalsabex.Client.Models.Zones z, System.String key)
		{
			return z.TakeMediaKey(key);
		}

		/// <summary>
		/// The setter writes UserSelectedCurrentZone, not CurrentZone, which the getter above
		/// reads. So the zone passed here is recorded as the user's choice, and no code here
		/// assigns it to CurrentZone.
		/// </summary>
		public static void property_set_current_zone(this global::Zalsabex.Client.Models.Zones zones, global::Zalsabex.Broker.Api.Zone z)
		{
			zones.UserSelectedCurrentZone = z;
		}
	}
}
