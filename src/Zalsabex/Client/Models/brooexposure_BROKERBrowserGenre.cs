/*
 * Adds image accessors to BrowserGenre and lists the members the ExposeProperty attributes
 * publish; both getters fall back to a generic image from RootBase when the genre has none.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(BrowserGenre))]
	[Zendazo.ExposeProperty("album_count","AlbumCount")]
	[Zendazo.ExposeProperty("main_performer_count","MainPerformerCount")]
	[Zendazo.ExposeProperty("sample_performers","SamplePerformers")]
	[Zendazo.ExposeProperty("sample_albums","SampleAlbums")]
	public static class brooexposure_BROKERBrowserGenre
	{
		public static ImageSpec property_get_image(/*this*/ BrowserGenre o)
		{
			// With an image, the spec comes from ImageHelper with 256 as its second argument;
			// without one, it comes from the generic image for this genre.
			if (o.Image == null)
	        {
	            return RootBase.Instance.GenericImages.Get(o).GetImageSpec();
	        }
	        
	        return RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 256);
		}
		public static object property_get_imageobj(/*this*/ BrowserGenre o)
		{
			if (o.Image == null)
	        {
	            return RootBase.Instance.GenericImages.Get(o);
	        }
	        
	        return o.Image;
		}
	}
}
