/*
 * Contract with one method that signals a change in media availability.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker
{
    public interface IServiceDetails
    {
        void NotifyMediaAvailabilityChanged();
    }

}
