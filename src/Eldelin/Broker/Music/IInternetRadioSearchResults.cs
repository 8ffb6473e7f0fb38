/*
 * Declares search results that are computed and delivered through a result callback.
 */
using Zalsabex.Broker;
using Zalsabex.Broker.Music;
namespace Eldelin.Broker.Music
{
    public interface IInternetRadioSearchResults
    {
        void Compute(Base.ResultCallback cb_result);
    }
}
