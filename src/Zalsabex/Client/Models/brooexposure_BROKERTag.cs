/*
 * Publishes Tag's image, description and sample images, plus an image object that substitutes a
 * generic image when the tag has none.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(Tag))]
	[Zendazo.ExposeProperty("image","Image")]
	[Zendazo.ExposeProperty("description","Description")]
	[Zendazo.ExposeProperty("sample_images","SampleImages")]
	public static class brooexposure_BROKERTag
	{
		public static object property_get_imageobj(/*this*/ Tag o)
		{
			if (o.Image == null)
	        {
	            // Returns the generic image object itself, not an image spec.
	            return RootBase.Instance.GenericImages.Get(o);
	        }
	        
	        return o.Image;
		}
	}
}
