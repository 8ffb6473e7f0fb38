/*
 * Adds an image getter to Vendor that asks the root ImageHelper for an image spec of Vendor.Image,
 * passing 256 and null. The attributes pair names with Vendor properties.
 */
namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zalsabex.Broker.Api.Vendor</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Vendor))]
	[global::Zendazo.ExposeProperty("friendly_name", "FriendlyName")]
	[global::Zendazo.ExposeProperty("name", "Name")]
	[global::Zendazo.ExposeProperty("website_url", "WebsiteUrl")]
	public static class brooexposure_BROKERVendor
	{
		public static global::QuameRio.ImageSpec property_get_image(this global::Zalsabex.Broker.Api.Vendor o)
		{
			return global::Zalsabex.Client.RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 256, null);
		}
	}
}
