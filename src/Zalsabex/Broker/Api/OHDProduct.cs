/*
 * A product with descriptive text, line art as SVG and PNG images, its vendor by id and by object,
 * and its presets.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OHDProduct
	{
		// Accessors
		// --- Metadata ---
		string ProductId
		{
			get;
		}
		string Name
		{
			get;
		}
		string Blurb
		{
			get;
		}
		string Type
		{
			get;
		}
		string SubType
		{
			get;
		}
		string VendorId
		{
			get;
		}
		Image LineArtSvg
		{
			get;
		}
		Image LineArtPng
		{
			get;
		}
		OHDVendor Vendor
		{
			get;
		}
		DataList<OHDPreset> Presets
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
