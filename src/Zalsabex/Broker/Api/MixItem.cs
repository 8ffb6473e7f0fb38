/*
 * One mix entry, holding a list of lite tracks.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface MixItem
	{
		// Accessors
		// --- State ---
		DataList<TrackLite> Tracks
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
