/*
 * Signal path element pointing to the preset, vendor and product in use.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OHDSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		OHDPreset Preset
		{
			get;
		}
		OHDVendor Vendor
		{
			get;
		}
		OHDProduct Product
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
