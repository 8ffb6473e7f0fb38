/*
 * A shared object holding a static logger; its constructor ignores the State it is given.
 */
using Zalsabex.Concurrency;
using Zalsabex.Logging;

namespace Zalsabex.Broker;

public class Diagnostics : SharedObject<Diagnostics, MiscThread>
{
    public static readonly Logger Log = new Logger("broker/diagnostics");

    public Diagnostics(State state)
    {

    }
}
