/*
 * Extends WorkBase with a bookmark-id method: it fetches the work's persistent id from the broker
 * library and passes its binary form to the callback as a Base64 string. On failure it logs a
 * warning with the returned status, and the callback receives null, so callers must handle a
 * missing id.
 */
using System;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    [Zendazo.Extension(typeof(WorkBase))]
    [Zendazo.ExposeProperty("work_id", "WorkId")]
    [Zendazo.ExposeProperty("broker", "Broker")]
    [Zendazo.ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERWorkBase
    {
        public static void method_generate_bookmark_id(WorkBase o, Action<string> cb)
        {
            RootBase.Instance.Broker.Library.GetPersistentWorkId(o, new ResultCallback<PersistentWorkId>
            (
                res =>
                {
                    if (res.IsSuccess)
                    {
                        cb(Convert.ToBase64String(res.Value.ToBinary()));
                    }
                    else
                    {
                        Log.WriteWarning("broker returned {0} trying to get persistent work id for {1}", res.Status, o.WorkId.ToString());
                        cb(null);
                    }
                }
            ));

        }
    }
}
