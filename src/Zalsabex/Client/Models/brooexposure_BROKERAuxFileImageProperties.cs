/*
 * Exposes image metadata of an aux file to the Broo layer and adds a computed width-to-height
 * ratio.
 */
using Zendazo;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(Zalsabex.Broker.Api.AuxFileImageProperties))]
	[ExposeProperty("format", "Format")]
	[ExposeProperty("width", "Width")]
	[ExposeProperty("height", "Height")]
	[ExposeProperty("bpp", "Bpp")]
	[ExposeProperty("type", "Type")]
	public static class brooexposure_BROKERAuxFileImageProperties
	{
		public static double? property_get_aspect_ratio(Zalsabex.Broker.Api.AuxFileImageProperties o)
		{
			// The cast makes the division floating-point, so 1600 by 1200 gives 1.333… rather than
			// 1.
			return o.Width / (double)o.Height;
		}
	}
}
