/*
 * Minimal playlist identity that Playlist extends: id, owning broker and media source.
 */
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	public interface PlaylistBase 
	{
		Sooid PlaylistId	{ get; }
		Broker Broker		{ get; }
		MediaSource Source  { get; }
	}
}
