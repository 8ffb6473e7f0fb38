/*
 * Exposes Songkick to scripts with one method that fetches a performer's events and gives the
 * callback two list sources: featured events first, then all events.
 */
using System;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client {
	[ExtensionAttribute(typeof(Songkick))]
	public static class brooexposure_BROKERSongkick
	{
		public static void method_get_performer_concerts(Songkick songkick, long performerId, Action<ListDataSource<SongkickEvent>, ListDataSource<SongkickEvent>> cb)
		{
			songkick.GetArtistEvents(performerId, result => {
			   // On failure both arguments are null.
			   if(result.IsFailure)
			   {
			   		cb(null, null);
			   }
			   else
			   {
			   		cb(new ListDataSource<SongkickEvent>(result.Value.FeaturedEvents), new ListDataSource<SongkickEvent>(result.Value.AllEvents));
			   }
			});
		}
	}
}
