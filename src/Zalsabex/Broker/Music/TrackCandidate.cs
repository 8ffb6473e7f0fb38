/*
 * Pairs a playlist item id with one proposed replacement track.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music {

	//-----------------------------------------------------------------------------------
	public class TrackCandidate
	{
		public long PlaylistItemId { get; set; }
		public TrackLite Candidate { get; set; }
	}
}
