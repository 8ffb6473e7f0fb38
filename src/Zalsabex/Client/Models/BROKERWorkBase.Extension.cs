/*
 * Adds a persistent bookmark id to broker works, fetched asynchronously from the library and
 * delivered through a callback.
 */
namespace Zalsabex.Client.Models
{
    using Base;
    using Broker.Api;
    using Zendazo;
    using System;

    [Extension(typeof(WorkBase))]
    [ExposeProperty("work_id", "WorkId")]
    [ExposeProperty("broker", "Broker")]
    [ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERWorkBase
    {
        public static void method_generate_bookmark_id(
          WorkBase o,
          Action<string> cb)
        {
            // The persistent work id is serialized with ToBinary and passed to cb as Base64. On
            // failure a warning with the WorkId is logged and cb receives null.
            RootBase.Instance.Broker.Library.GetPersistentWorkId(o, (res =>
            {
                if (res.IsSuccess)
                {
                    cb(Convert.ToBase64String(res.Value.ToBinary()));
                }
                else
                {
                    Log.WriteWarning("broker returned {0} trying to get persistent work id for {1}", res.Status, o.WorkId);
                    cb(null);
                }
            }));
        }
    }
}
