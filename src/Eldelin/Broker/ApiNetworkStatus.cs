/*
 * Exposes internet reachability as a shared object. The constructor reads the initial status from
 * the state's NetworkReachability and subscribes to its changes. Each change is posted to
 * recompute the cached flag and fire Changed, and the property reads the flag through Read.
 */
using System;

using Base;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{
    public sealed class ApiNetworkStatus : SharedObject<ApiNetworkStatus, MiscThread>, Api.NetworkStatus
    {
        /// <summary>
        /// Static, so every instance shares one handler list, which is passed explicitly to
        /// AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        private static Event<Action<Api.NetworkStatus>> ChangedEvent = new Event<Action<Api.NetworkStatus>>();

        private State _state;
        private bool  _isinternetconnected;

        public ApiNetworkStatus(State state)
        {
            _state = state;
            _isinternetconnected = _state.NetworkReachability.Status == NetworkReachability.NetworkStatus.Reachable;
            _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
        }

        private void ev_reachability_changed(NetworkReachability reachability)
        {
            // The recompute and the event are queued through Post rather than run inside the
            // reachability callback. WriteBarrier is called before the cached field is
            // overwritten, as the other setters in these files do.
            Post(() =>
            {
                WriteBarrier();
                _isinternetconnected = _state.NetworkReachability.Status == NetworkReachability.NetworkStatus.Reachable;
                FireEvent<Action<Api.NetworkStatus>>(ChangedEvent, h => h(this));
            });
        }

        protected override ApiNetworkStatus Copy()
        {
            return (ApiNetworkStatus)MemberwiseClone();
        }

        public bool IsInternetConnected 
        {
            get
            {
                return Read(self => self._isinternetconnected);
            }
        }


        public event Action<Api.NetworkStatus> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
