/*
 * Adds accessor functions to GenericImages and to broker Image objects, as static methods that
 * take the extended object as their first argument. For images, a requested display size becomes
 * an ImageSpec through the root's ImageHelper, and the original dimensions, format and features
 * are reported. Images that carry a default aspect must go through the aspect variant.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zendazo;
using QuameRio;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(GenericImages))]
	[ExposeConstMethod("get", "GetObject")]
	public static class brooexposure_GenericImages
	{
		/// <summary>
		/// A null object maps to Random(0), which is Generic01.jpg since 0 % 5 + 1 = 1.
		/// </summary>
		public static GenericImage constmethod_random(GenericImages gi, object o)
		{
			return o == null ? GenericImage.Random(0) : GenericImage.Random(o.GetHashCode());
		}
		public static GenericImage constmethod_dailypicks_background(GenericImages gi)
		{
			return GenericImage.GetFromType("dailypicks_background");
		}
	}

	[Extension(typeof(Image))]
	public static class brooexposure_BROKERImage
	{
		public static ImageSpec property_get_image(Image o)
		{
			throw new NotSupportedException("this shouldn't be used anymore. Use get_spec or get_spec_aspect instead");
		}
		
		/// <summary>
		/// A zero width or height logs a warning and returns null. An image with a default aspect
		/// is also refused with null, because it needs an aspect name. Only images without one
		/// reach ImageHelper, with a null aspect.
		/// </summary>
		public static ImageSpec method_get_spec(Image o, float width, float height, float scaleFactor)
		{
			if(width == 0 || height == 0)
			{
				Log.WriteWarning($"get_spec called with zero width or height: ({width}x{height}), scaleFactor: {scaleFactor}");
				return null;
			}

			if(o.DefaultAspect != null)
			{
				Log.WriteWarning($"{o} requires an aspect ratio, default aspect is {o.DefaultAspect}");
				return null;
			}

			return RootBase.Instance.ImageHelper.GetImageSpec(o, width, height, scaleFactor, null);
		}
		
		public static ImageSpec method_get_spec_aspect(Image o, string aspect, float width, float height, float scaleFactor)
		{
			if(width == 0 || height == 0)
			{
				Log.WriteWarning($"get_spec_aspect called with zero width or height: ({width}x{height}), aspect: {aspect}, scaleFactor: {scaleFactor}");
				return null;
			}

			// The aspect argument is forwarded only for images that have a default aspect; for
			// others it is replaced by null.
			return RootBase.Instance.ImageHelper.GetImageSpec(o, width, height, scaleFactor, o.DefaultAspect == null ? null : aspect);
		}
		
		public static int? property_get_width(Image o)
		{
			return o?.OriginalWidth;
		}
		
		public static int? property_get_height(Image o)
		{
			return o?.OriginalHeight;
		}
		
		/// <summary>
		/// Null when either dimension is unknown; for example, 1920 by 1080 gives about 1.778.
		/// </summary>
		public static double? property_get_aspect_ratio(Image o)
		{
			if(o != null)
				if(o.OriginalWidth.HasValue)
					if(o.OriginalHeight.HasValue)
						return (double)o.OriginalWidth.Value / (double)o.OriginalHeight.Value;
				
			return null;
		}

		public static object property_get_image_id(Image o)
		{
			return o?.ImageId;
		}
		
		/// <summary>
		/// Unlike the width, height and id getters, this getter and the next one read o directly,
		/// so the image must not be null.
		/// </summary>
		public static string property_get_default_aspect(Image o)
		{
			return o.DefaultAspect;
		}
		
		public static bool property_get_supports_aspect_ratio(Image o)
		{
			return o.DefaultAspect != null;
		}

		public static bool property_get_is_generic(Image o)
		{
			return false;			
		}
		
		public static string property_get_format(Image o)
		{
			return o != null && o.OriginalFormat != null ? o.OriginalFormat.Value.ToString() : null;
		}

		public static Zalsabex.Broker.Api.ImageFeatures property_get_features(Image o)
		{
			Eldelin.Debug.WriteInfo("GET FEATURES!!!!! " + o.OriginalFeatures);
			return o.OriginalFeatures;
		}
	}
}
