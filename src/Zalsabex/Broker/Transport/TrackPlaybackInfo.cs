/*
 * Container for a list of TrackLite entries, each optionally paired with a playlist item id;
 * Tracks starts as an empty list rather than null.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Zalsabex.Broker.Transport
{
	public sealed class TrackPlaybackInfo
	{
		public TrackPlaybackInfo()
		{
			Tracks = new List<TrackMediaInfo>();
		}

		public IList<TrackMediaInfo> Tracks
		{
			get;
			set;
		}
	}

	public sealed class TrackMediaInfo
	{
		public long? PlaylistItemId
		{
			get;
			set;
		}

		public TrackLite Track
		{
			get;
			set;
		}
	}
}
