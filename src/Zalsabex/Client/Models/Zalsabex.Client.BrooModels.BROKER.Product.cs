/*
 * Adds a line-art image getter to Product that asks the root ImageHelper for an image spec of
 * LineArtImage, passing 256 and null. The attributes pair snake_case names with Product properties
 * such as Vendor, ModelName and ManualUrl.
 */
namespace Zalsabex.Client.Models
{
	//! Extending model type <c>Zalsabex.Broker.Api.Product</c> with the module <c>models</c>.
	[global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Product))]
	[global::Zendazo.ExposeProperty("vendor", "Vendor")]
	[global::Zendazo.ExposeProperty("friendly_name", "FriendlyName")]
	[global::Zendazo.ExposeProperty("model_name", "ModelName")]
	[global::Zendazo.ExposeProperty("is_zalsabex_ready", "IsZalsabexReady")]
	[global::Zendazo.ExposeProperty("is_zalsabex_tested", "IsZalsabexTested")]
	[global::Zendazo.ExposeProperty("manual_url", "ManualUrl")]
	public static class brooexposure_BROKERProduct
	{
		public static global::QuameRio.ImageSpec property_get_line_art_image(this global::Zalsabex.Broker.Api.Product o)
		{
			return global::Zalsabex.Client.RootBase.Instance.ImageHelper.GetImageSpec(o.LineArtImage, 256, null);
		}
	}
}
