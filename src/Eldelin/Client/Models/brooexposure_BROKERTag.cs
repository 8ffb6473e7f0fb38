/*
 * Gives a Tag an image object: its own Image when set, otherwise the generic image chosen for that
 * tag from RootBase.Instance.GenericImages.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using Basics;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    [Extension(typeof(Tag))]
    [Zendazo.ExposeProperty("image", "Image")]
    [Zendazo.ExposeProperty("description", "Description")]
    [Zendazo.ExposeProperty("sample_images", "SampleImages")]
    public static class brooexposure_BROKERTag
    {
        public static object property_get_imageobj(Tag o)
        {
            if (o.Image == null)
            {
                return RootBase.Instance.GenericImages.Get((Tag)o);
            }
            else
            {
                return o.Image;
            }
        }
    }
}
