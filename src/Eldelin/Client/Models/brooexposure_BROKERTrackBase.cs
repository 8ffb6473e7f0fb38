/*
 * Fetches a track's lyrics through the broker's library and passes them to a callback.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;
using Basics;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    [Extension(typeof(TrackBase))]
    [Zendazo.ExposeProperty("track_id", "TrackId")]
    [Zendazo.ExposeProperty("broker", "Broker")]
    [Zendazo.ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERTrackBase
    {
        public static void method_get_lyrics(TrackBase o, Action<Lyrics> cb)
        {
            RootBase.Instance.Broker.Library.GetLyrics(o, delegate(Result<Lyrics> res)
            {
                // A failed lookup is logged with the track id and status, and the callback still
                // runs, with null. Callers must treat null as no lyrics.
                if (res.IsSuccess == false)
                {
                    Log.WriteWarning("error retrieving lyrics for {0}: {1}",
                        o.TrackId, res.Status);
                }
                cb(res.IsSuccess ? res.Value : null);
            });
        }
    }
}
