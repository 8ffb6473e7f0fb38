/*
 * Holds the broker's process-wide singletons: a State built once by Create, a StorageManager
 * created when the type loads, and a replaceable Relaunch action. Create has to run first and only
 * once; Init, Api and NetworkReachability throw InvalidOperationException until it has. The memory
 * logger and CloseForExit also reach into the same State.
 */
namespace Zalsabex.Broker.Modules
{
    using System;
    using Eldelin;
    using Zalsabex.Broker.Api;
    using Zalsabex.Broker.Music;
    using Zalsabex.BitsManagement;
    using Zalsabex.Storage;

    public static class Core
    {
        #region private

        static State __state;
        static BrokerConfig __config;
        static StorageManager __storage = new StorageManager();

        #endregion private

        #region public

        /// <summary>
        /// This is a no-op until SetRelaunch replaces it, so calling it before then does nothing.
        /// </summary>
        public static System.Action Relaunch = () => { };

        public static void Create(BrokerConfig config, string platform)
        {
            Debug.WriteInfo("[broker] starting " + config.UniqueId.ToString());

            // A second Create throws here, but the starting line is logged before this check runs.
            if (null != __state)
            {
                throw new InvalidOperationException();
            }
            // __config is set inside the constructor argument, so Config returns null until Create
            // runs.
            __state = new State(__config = config, __storage);
        }

        public static void SetRelaunch(System.Action relaunch)
        {
            Core.Relaunch = relaunch;
        }

        public static BrokerConfig Config
        {
            get { return __config; }
        }

        /// <summary>
        /// The process's storage backends; it exists from the start, before Create.
        /// </summary>
        public static StorageManager StorageManager
        {
            get { return __storage; }
        }

        public static void Init()
        {
            if (null == __state)
                throw new InvalidOperationException();
            __state.Init();
        }

        internal static State State
        {
            get { return __state; }
        }

        public static Root Api
        {
            get
            {
                if (null == __state) throw new InvalidOperationException();
                return __state.ApiRoot;
            }
        }

        public static NetworkReachability NetworkReachability {
			get {
                if (null == __state) throw new InvalidOperationException();
                return __state.NetworkReachability;
			}
		}

        public static void StartGcMemoryLogger()
        {
            // The logger starts only when this flag reads true; false is passed as the fallback.
            if (Bits.Get("zalsabex.broker.core.memory_stats").GetBool(false))
            {
                GcHeapStatsListener.Start(() =>
                {
                    // The null-conditional chain gives the listener null before Create, or when
                    // the state has no Music or Library.
                    return __state?.Music?.Library;
                });
            }
        }

        public static void CloseForExit()
        {
            // There is no null check here, so calling this before Create throws
            // NullReferenceException.
            __state.CloseForExit();
        }

        #endregion public
    }
}
