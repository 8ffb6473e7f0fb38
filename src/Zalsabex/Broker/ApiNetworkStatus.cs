/*
 * Exposes whether the internet is reachable through the NetworkStatus API. The flag is taken from
 * State's NetworkReachability at construction and recomputed each time reachability changes. The
 * change handler does its update inside Post: it calls WriteBarrier, rewrites the flag and then
 * fires Changed. Readers go through Read rather than the field itself.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

public sealed class ApiNetworkStatus : SharedObject<ApiNetworkStatus, MiscThread>, NetworkStatus
{
    State _state;

    // guarded-by: ThreadState
    bool _isinternetconnected;

    public ApiNetworkStatus(State state)
    {
        _state = state;

        _isinternetconnected = _state.NetworkReachability.Status == Eldelin.NetworkReachability.NetworkStatus.Reachable;
        _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
    }

    void ev_reachability_changed(Eldelin.NetworkReachability reachability)
    {
        Post(delegate ()
        {
            WriteBarrier();
            _isinternetconnected = _state.NetworkReachability.Status == Eldelin.NetworkReachability.NetworkStatus.Reachable;
            FireEvent(ChangedEvent, (action) => action(this));
        });
    }

    protected override ApiNetworkStatus Copy()
    {
        // MemberwiseClone is a shallow copy, so the copy shares the same State reference as this
        // instance.
        return (ApiNetworkStatus) MemberwiseClone();
    }

    //
    // NetworkStatus overrides
    //
    public bool IsInternetConnected => Read(self => self._isinternetconnected);

    static Event<Action<NetworkStatus>> ChangedEvent = new();
    public event Action<NetworkStatus> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }
}
