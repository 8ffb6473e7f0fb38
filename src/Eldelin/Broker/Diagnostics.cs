/*
 * Declares a shared object with a static logger named "broker/diagnostics"; its constructor
 * receives the broker state but keeps nothing from it.
 */
using Eldelin;
using Eldelin.Concurrency;
using Zalsabex.Browse;
using Eldelin.Broker.Api;
using Zalsabex.Core.Persistence;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Core.Diagnostics;
using Zalsabex.Http;
using Zalsabex.Security;

namespace Eldelin.Broker
{
    public class Diagnostics : SharedObject<Diagnostics, MiscThread>
    {
        static public readonly Logger Log = new Logger("broker/diagnostics");

        public Diagnostics(State state)
        {
        }
    }
}
