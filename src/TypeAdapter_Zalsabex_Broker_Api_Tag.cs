/*
 * Read-only adapter for Tag. image, sample_images and description are read directly, while
 * imageobj is produced by brooexposure_BROKERTag.property_get_imageobj.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Tag
{
    public static Value property_get_image(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Tag)arg0 ).Image ));
    }
    public static Value property_get_sample_images(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Tag)arg0 ).SampleImages ));
    }
    /// <summary>
    /// This entry is separate from property_get_image. It goes through the static helper instead of
    /// reading Tag.Image.
    /// </summary>
    public static Value property_get_imageobj(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERTag.property_get_imageobj((Zalsabex.Broker.Api.Tag)arg0) ));
    }
    public static Value property_get_description(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Tag)arg0 ).Description ));
    }
}
