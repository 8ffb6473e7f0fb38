/*
 * Declares a contract for objects that expose a Sooid node identifier.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker
{
    public interface IMediaNode
    {
        Sooid NodeId { get; }
    }
}
