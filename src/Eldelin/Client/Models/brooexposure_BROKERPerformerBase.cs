/*
 * Extends PerformerBase with a bookmark-id method: it asks the broker library for the performer's
 * persistent id and passes its binary form to the callback as a Base64 string. On failure it logs
 * a warning with the returned status, and the callback receives null, so callers must allow for a
 * missing id.
 */
using System;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    [Zendazo.Extension(typeof(PerformerBase))]
    [Zendazo.ExposeProperty("performer_id", "PerformerId")]
    [Zendazo.ExposeProperty("broker", "Broker")]
    [Zendazo.ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERPerformerBase
    {
        public static void method_generate_bookmark_id(PerformerBase o, Action<string> cb)
        {
            RootBase.Instance.Broker.Library.GetPersistentPerformerId(o, new ResultCallback<PersistentPerformerId>
            (
                res =>
                {
                    if (res.IsSuccess)
                    {
                        cb(Convert.ToBase64String(res.Value.ToBinary()));
                    }
                    else
                    {
                        Log.WriteWarning("broker returned {0} trying to get persistent performer id for {1}", res.Status, o.PerformerId.ToString());
                        cb(null);
                    }
                }
            ));

        }
    }
}
