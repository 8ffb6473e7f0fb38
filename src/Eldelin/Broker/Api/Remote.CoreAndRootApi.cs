/*
 * Creates proxies for the core and root API objects, each bound to a fixed object id in the given
 * remoting context.
 */
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public partial class CoreApi
    {
        public static Zalsabex.Broker.Api.CoreApi GetProxy(Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            int f = cx.TypeToChanko[typeof(CoreApi)];
            // Every value of f reaches the default branch, so the result is always a proxy with
            // object id 1. The TypeToChanko lookup still runs first.
            switch (f)
            {
                default:
                    return new Eldelin_Broker_Api_CoreApi_Proxy(cx, 1);

            }
        }

    }

    public partial class RootApi
    {
        public static Zalsabex.Broker.Api.RootApi GetProxy(Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            int f = cx.TypeToChanko[typeof(RootApi)];
            // As above, every value reaches the default branch, which gives object id 3.
            switch (f)
            {
                default:
                    return new Eldelin_Broker_Api_RootApi_Proxy(cx, 3);

            }
        }

    }


}
