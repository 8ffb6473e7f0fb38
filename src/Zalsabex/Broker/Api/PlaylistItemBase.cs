/*
 * Minimal playlist entry: a numeric item id, its track and its owning playlist.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	public interface PlaylistItemBase
	{   
		long          PlaylistItemId { get; }
		TrackBase     Track          { get; }
		Playlist      Playlist       { get; }		
	}
}
