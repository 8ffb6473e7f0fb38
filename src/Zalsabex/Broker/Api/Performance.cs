/*
 * A performance that adds a nullable popularity and its track list to PerformanceLite.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Performance : PerformanceLite
	{
		// Accessors
		// --- State ---
		double? Popularity
		{
			get;
		}
		// --- Collections ---
		DataList<Track> Tracks
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
