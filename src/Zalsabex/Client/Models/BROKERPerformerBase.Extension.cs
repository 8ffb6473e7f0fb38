/*
 * Adds an analytics id and a persistent bookmark id to broker performers. The bookmark id is
 * fetched asynchronously from the library and delivered through a callback as Base64 text, or null
 * on failure.
 */
namespace Zalsabex.Client.Models
{
    using Base;
    using Broker.Api;
    using Zendazo;
    using System;

    [Extension(typeof(PerformerBase))]
    [ExposeProperty("performer_id", "PerformerId")]
    [ExposeProperty("broker", "Broker")]
    [ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERPerformerBase
    {
        /// <summary>
        /// Lite performers report their Zalsabex id; other performer types use PerformerId.
        /// </summary>
        public static long? property_get_analytics_performer_id(
            PerformerBase o)
        {
            if (!(o is PerformerLite performerLite))
                return o.PerformerId;
            return performerLite.ZalsabexPerformerId;
        }

        /// <summary>
        /// Works the same way as the album and work versions: the persistent performer id is
        /// serialized with ToBinary and Base64-encoded. A failed lookup logs a warning with the
        /// PerformerId and calls cb with null.
        /// </summary>
        public static void method_generate_bookmark_id(
          PerformerBase o,
          Action<string> cb)
        {
            RootBase.Instance.Broker.Library.GetPersistentPerformerId(o, (res =>
            {
                if (res.IsSuccess)
                {
                    cb(Convert.ToBase64String(res.Value.ToBinary()));
                }
                else
                {
                    Log.WriteWarning("broker returned {0} trying to get persistent performer id for {1}", res.Status, o.PerformerId);
                    cb(null);
                }
            }));
        }
    }
}
