/*
 * Holds the broker's single State and config in static fields. Create builds the State once and
 * Init must follow it, while Init, Api and NetworkReachability throw InvalidOperationException
 * until Create has run. Relaunch is a no-op until SetRelaunch replaces it.
 */
using System;

using Base;

namespace Eldelin.Broker.Modules
{
    public static class Core
    {
        public static void Create(Api.BrokerConfig config,string platform)
        {
            Debug.WriteInfo($"[broker] starting {config.UniqueId}");
            if (__state != null) throw new InvalidOperationException();
            // __config is assigned before the State constructor runs. If that constructor throws,
            // Config is set while __state stays null, so Create can still be called again.
            __state = new State(__config = config);
        }
        public static void SetRelaunch(Action relaunch)
        {
            Relaunch = relaunch;
        }

        public static Api.BrokerConfig Config { get { return __config; } }
        public static void Init() { if (__state == null) throw new InvalidOperationException(); __state.Init(); }

        static State __state;
        internal static State State { get { return __state; } }
        public static Api.Root Api { get { if (__state == null) throw new InvalidOperationException(); return __state.ApiRoot; } }
        public static NetworkReachability NetworkReachability { get { if (__state == null) throw new InvalidOperationException(); return __state.NetworkReachability; } }
                
        static Api.BrokerConfig __config;

        public static Action Relaunch = () => {};
    }
}
