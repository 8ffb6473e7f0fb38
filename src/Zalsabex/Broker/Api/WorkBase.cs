/*
 * Minimal identity of a work: numeric id, owning broker and source.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WorkBase
{
    long WorkId { get; }
    Broker Broker { get; }
    MediaSource Source { get; }
}

}
