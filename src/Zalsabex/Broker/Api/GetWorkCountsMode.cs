/*
 * Declares two modes: LibraryOnly is zero and the default, and All is one.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    public enum GetWorkCountsMode
    {
        LibraryOnly = 0,
        All = 1,
    }
}
