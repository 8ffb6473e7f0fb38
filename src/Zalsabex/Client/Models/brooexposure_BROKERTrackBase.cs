/*
 * Publishes TrackBase identifiers and source, and adds an asynchronous lyrics lookup through the
 * broker library.
 */
using System;
using Zendazo;
using QuameRio;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(TrackBase))]
	[Zendazo.ExposeProperty("track_id","TrackId")]
	[Zendazo.ExposeProperty("broker","Broker")]
	[Zendazo.ExposeProperty("source","Source")]
	public static class brooexposure_BROKERTrackBase
	{
		public static void method_get_lyrics(/*this*/ TrackBase o, Action<Lyrics> cb)
        {
            RootBase.Instance.Broker.Library.GetLyrics(o, delegate(Result<Lyrics> res)
            {
                // On failure, the track id and status are logged as a warning and the callback
                // still runs with null, so callers must treat null as no lyrics.
                if (!res.IsSuccess)
                {
                    Log.WriteWarning("error retrieving lyrics for {0}: {1}", o.TrackId, res.Status);
                }
                
                cb(res.IsSuccess ? res.Value : null);
            });
        }
	}
}
