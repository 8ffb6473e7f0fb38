/*
 * Playlist entry that adds a position and a TrackLite to PlaylistItemBase and raises a change
 * event.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PlaylistItem : PlaylistItemBase
	{   
		int Index     { get; } // -1 when unknown
		TrackLite Track { get; }        
		
		event Action<PlaylistItem> Changed;
	}
}
