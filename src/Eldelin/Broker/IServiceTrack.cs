/*
 * Contract for a track object that can be torn down through Destroy.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker
{
    public interface IServiceTrack
    {
        void Destroy();
    }
}
