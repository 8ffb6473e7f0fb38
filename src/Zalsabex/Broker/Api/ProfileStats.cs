/*
 * Listening statistics for a profile: the current Period with its valid alternatives, top
 * performer, album and genre histograms, and maximum play minutes for performers and albums, plus
 * Discard and Changed.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface ProfileStats
	{
		bool        IsProfileEmpty                { get; }	
		string        Period                      { get; }	
		DataList<string> ValidPeriods			  { get; }	

		DataList<HistogramItem<PerformerLite>> TopPerformers    { get; }
		int MaxPerformerPlayTimeMinutes						  { get; }

		DataList<HistogramItem<AlbumLite>> TopAlbums	        { get; }
		int MaxAlbumPlayTimeMinutes							  { get; }

		DataList<HistogramItem<BrowserGenre>> Genres			{ get; }

		void Discard();
		event Action<ProfileStats> Changed;
	}
}
