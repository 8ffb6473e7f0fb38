/*
 * A vendor with names, blurb and logo, its Products, and a separate AllPresets list.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OHDVendor
	{
		// Accessors
		// --- Metadata ---
		string VendorId
		{
			get;
		}
		string Name
		{
			get;
		}
		string OfficialName
		{
			get;
		}
		string Blurb
		{
			get;
		}
		Image Logo
		{
			get;
		}
		DataList<OHDProduct> Products
		{
			get;
		}
		DataList<OHDPreset> AllPresets
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
