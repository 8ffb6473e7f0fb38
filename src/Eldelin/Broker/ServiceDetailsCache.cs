/*
 * Collects service details through Cache. Each time the state passed to the constructor raises
 * IsMediaAvailableChanged, it calls NotifyMediaAvailabilityChanged on every entry in the list.
 */
using Base;
using Zalsabex.Broker;
namespace Eldelin.Broker
{
  public class ServiceDetailsCache
  {
    private readonly WeakList<IServiceDetails> _cache = new WeakList<IServiceDetails>();

    public ServiceDetailsCache(State state)
    {
      state.IsMediaAvailableChanged += ev_ismediaavailable_changed;
    }

    private void ev_ismediaavailable_changed(State state)
    {
      foreach (var it in _cache)
      {
        it.NotifyMediaAvailabilityChanged();
      }
    }

    public void Cache(IServiceDetails details)
    {
      _cache.Add(details);
    }
  }
}
