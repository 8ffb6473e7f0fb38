/*
 * Builds and owns the broker runtime: a misc thread and a remoting thread, the subsystem objects,
 * and the brackets around `SharedState` access. The constructor starts both threads, then sends
 * setup steps to them in a fixed order. Remoting goes before misc in each round, because misc
 * setup opens remoting access. `Init` later posts the asynchronous work. Once setup finishes,
 * every entry to the misc thread begins a misc mutation plus remoting access, and every exit
 * closes them in reverse. The internal access methods let outside callers such as `ApiRoot`
 * bracket both shared states at once.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using System;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker.Distributed;
using Eldelin.Broker.Download;
using Eldelin.Broker.Localization;
using Eldelin.Broker.Notifications;
using Eldelin.Broker.FileBrowser;
using Eldelin.Broker.Util;
using Eldelin.Broker.Boot;
using Eldelin.Broker.AppUpdates;
using Base;
using Broker.Core;
using MusicDb;
using Messaging;
using Capabilities;
using System.Diagnostics;
using Eldelin.Broker.Modules.Core;

namespace Eldelin.Broker
{
    public sealed class State
    {
        private readonly BrokerConfig _config;
        private Settings _settings;
        private Updates _updates;
        private LoadStatus _loadstatus;
        private ApiRoot _apiroot;
        private FileBrowser.Module _filebrowser;

        private readonly SystemNotification _systemnotification = SystemNotification.Instance;
        private readonly SynchronizationContextThread _miscthread = new SynchronizationContextThread("Broker:Misc");
        private readonly RemotingClientContext _remotingthread = new
            RemotingClientContext<RemotingThread>("Broker:Remoting");

        /// <summary>
        /// Records whether the distributed broker is enabled, so `Enable` and `Disable` run only on
        /// transitions.
        /// </summary>
        private bool _remote_enabled;
        private Eldelin.Broker.Distributed.DistributedBroker _distributedbroker;

        public Settings Settings { get { return _settings; } }
        public AppType AppType { get { return Config.AppType; } }

        public SynchronizationContextThread MiscThread { get { return _miscthread; } }
        public RemotingClientContext RemotingThread { get { return _remotingthread; } }
        public BrokerConfig Config { get { return _config; } }
        public Updates Updates { get { return _updates; } }
        public Eldelin.Broker.Api.DistributedBroker DistributedBroker { get { return _distributedbroker; } }

        public NetworkReachability NetworkReachability { get { return NetworkReachability.Instance; } }
        public SystemNotification SystemNotification { get { return _systemnotification; } }

        public LoadStatus LoadStatus { get { return _loadstatus; } }
        public Guid BrokerId { get { return _config.UniqueId; } }
        public Eldelin.Broker.Api.Root ApiRoot { get { return _apiroot; } }
        public FileBrowser.Module FileBrowser { get { return _filebrowser; } }

        /// <summary>
        /// The request prefix is registered before any other setup runs.
        /// </summary>
        public State(BrokerConfig config)
        {
            Bits.AddRequestPrefix("zalsabex.broker.");
            _config = config;

            Zalsabex.Analytics.EventManager.Instance.AddUserId($"broker:{_config.UniqueId}");

            PT.Start("start threads");
            _miscthread.Start();
            _remotingthread.Start();
            PT.End();
            PT.Start("init remoting thread sync0");
            // The first round installs the mutation hooks on both threads. The second round
            // creates the objects.
            _remotingthread.Send(_InitRemotingThreadSync0);
            PT.End();
            PT.Start("init misc thread sync0");
            _miscthread.Send(_InitMiscThreadSync0);
            PT.End();

			//watch _InitMiscThreadSync and _InitRemotingThreadSync for creation order issues

            PT.Start("init remoting thread sync");
            _remotingthread.Send(_InitRemotingThreadSync);
            PT.End();
            PT.Start("init misc thread sync");
            // Misc setup runs after the remoting round because it calls `InitAccess` and
            // `BeginAccess` on `SharedState<RemotingThread>`.
            _miscthread.Send(_InitMiscThreadSync);
            PT.End();
        }
        /// <summary>
        /// Posted rather than sent, so this returns before sharing and the file browser are set up.
        /// It relies on the fields assigned during misc setup in the constructor.
        /// </summary>
        public void Init()
        {
            PT.Start("init threads async");
            _miscthread.Post(_InitMiscThreadAsync);
            PT.End();
        }
        public void _InitRemotingThreadSync0()
        {
            // This call arrived before the hooks existed, so the mutation for the current run is
            // begun by hand. The hooks below cover every later entry and exit.
            SharedState<RemotingThread>.BeginMutation();
            _remotingthread.BeforeEntry += SharedState<RemotingThread>.BeginMutation;
            _remotingthread.AfterExit += SharedState<RemotingThread>.EndMutation;
        }
        public void _InitRemotingThreadSync()
        {
        }
        void _InitMiscThreadSync0()
        {
            // Same pattern as the remoting thread, for `SharedState<MiscThread>`.
            SharedState<MiscThread>.BeginMutation();
            _miscthread.BeforeEntry += SharedState<MiscThread>.BeginMutation;
            _miscthread.AfterExit += SharedState<MiscThread>.EndMutation;
        }

        void _InitMiscThreadSync()
        {
            PT.Start("init settings");
            // Each constructor receives this `State`. `_loadstatus` is assigned after `ApiRoot`
            // and `DistributedBroker`, so anything reading `LoadStatus` during those constructors
            // gets null.
            _settings = new Settings(this);
            PT.End();
            PT.Start("init updates");
            _updates = new Updates(this);
            PT.End();
            PT.Start("init apibroker");
            _apiroot = new ApiRoot(this);
            PT.End();
            PT.Start("init distbroker");
            _distributedbroker = new Eldelin.Broker.Distributed.DistributedBroker(this);
            PT.End();
            PT.Start("init loadstatus");
            _loadstatus = new LoadStatus();
            PT.End();
            PT.Start("constructor filebrowser");
            _filebrowser = new FileBrowser.Module(this);
            PT.End();

            //the state of our world after the initializers setup
            PT.Start("thread setup");
            // Remoting access is opened by hand here, because the hooks current at this entry
            // began only a misc mutation.
            SharedState<RemotingThread>.InitAccess();
            SharedState<RemotingThread>.BeginAccess(null);
            SharedState<RemotingThread>.FlushEvents();

            // The plain hooks are removed before the combined ones are added, so an entry does not
            // begin the misc mutation twice.
            _miscthread.BeforeEntry -= SharedState<MiscThread>.BeginMutation;
            _miscthread.AfterExit -= SharedState<MiscThread>.EndMutation;
            //combined remoting/misc begin access
            _miscthread.BeforeEntry += () => { SharedState<MiscThread>.BeginMutation(); 
                SharedState<RemotingThread>.BeginAccess(null); SharedState<RemotingThread>.FlushEvents(); };
            _miscthread.AfterExit += () => { SharedState<RemotingThread>.EndAccess(); SharedState<MiscThread>.EndMutation(); };
            PT.End();
        }

        void _InitMiscThreadAsync()
        {
            _UpdateSharing();
            _filebrowser.Init();
        }

        /// <summary>
        /// Sharing is wanted only when SOOD is supported and the app type discovers others.
        /// </summary>
        void _UpdateSharing()
        {
            var should_remote_enable = (Config.SoodSupported && AppType.DiscoversOthers);

            // The SOOD connection is initialized on each false-to-true transition, before the flag
            // is set below.
            if (should_remote_enable && !_remote_enabled)
            {
                //only do this the first time we go from false to true
                if (Eldelin.Broker.Distributed.Constants.ProtocolHash == null)
                {
                    Debug.WriteWarning("+------------------------------------------------+");
                    Debug.WriteWarning("|                                                |");
                    Debug.WriteWarning("| Remoting assembly couldn't be loaded. Verify   |");
                    Debug.WriteWarning("| Zalsabex.Remoting.targets ran successfully.        |");
                    Debug.WriteWarning("|                                                |");
                    Debug.WriteWarning("+------------------------------------------------+");
                    // Returning here leaves `_remote_enabled` false, so the distributed broker
                    // stays off and the next call repeats this check.
                    return;
                }
                Eldelin.SOOD.Connection.Instance.Init();
            }

            if (should_remote_enable && !_remote_enabled)
            {
                _remote_enabled = true;
                _distributedbroker.Enable();
            }

            // Disables only if sharing was enabled and is no longer wanted.
            if (!should_remote_enable && _remote_enabled)
            {
                _remote_enabled = false;
                _distributedbroker.Disable();
            }
        }

        #region SharedState Integration
        /// <summary>
        /// Initializes access control for all thread-specific SharedState instances
        /// </summary>
        internal void InitAccess()
        {
            SharedState<RemotingThread>.InitAccess();
            SharedState<MiscThread>.InitAccess();
        }
        
        /// <summary>
        /// Begins access control for all thread-specific SharedState instances
        /// </summary>
        /// <param name="out_mutated_objects">Optional list to populate with mutated objects after write barrier</param>
        internal void BeginAccess(List<Object> out_mutated_objects = null)
        {
            // Both shared states are opened before either flushes events, so handlers run with
            // both in access. The same list gathers mutated objects from both.
            SharedState<RemotingThread>.BeginAccess(out_mutated_objects);
            SharedState<MiscThread>.BeginAccess(out_mutated_objects);
            SharedState<RemotingThread>.FlushEvents();
            SharedState<MiscThread>.FlushEvents();
        }

        /// <summary>
        /// Unconditionally ends access control for all thread-specific SharedState instances
        /// </summary>
        internal void EndAccessUnconditional()
        {
            // Results are ignored: misc is ended first, then remoting, and no reopening happens.
            SharedState<MiscThread>.MaybeEndAccess();
            SharedState<RemotingThread>.MaybeEndAccess();
        }

        /// <summary>
        /// Ends access control for all thread-specific SharedState instances
        /// </summary>
        internal void EndAccess()
        {
            // `MaybeEndAccess` returns false when an instance reentered. Both are then reopened
            // and ending is retried until both end in the same pass.
            while (true)
            {
                var misc_ended = SharedState<MiscThread>.MaybeEndAccess();
                var remote_ended = SharedState<RemotingThread>.MaybeEndAccess();

                if (misc_ended && remote_ended)
                {
                    break;
                }

                BeginAccess(null);
            }
        }

        /// <summary>
        /// Conditionally ends access control for all thread-specific SharedState instances
        /// </summary>
        /// <param name="out_mutated_objects">Optional list to populate with mutated objects after write barrier</param>
        /// <returns>True if all instances ended access, false if reentered</returns>
        internal bool MaybeEndAccess(List<Object> out_mutated_objects = null)
        {
            bool misc_ended = true;
            bool remote_ended = true;

            // `&=` on true just yields each result.
            misc_ended &= SharedState<MiscThread>.MaybeEndAccess();
            remote_ended &= SharedState<RemotingThread>.MaybeEndAccess();

            if (!misc_ended || !remote_ended)
            {
                // If either instance did not end, both are reopened, including one that did end.
                // The caller must try again later to close.
                BeginAccess(out_mutated_objects);
            }

            return misc_ended && remote_ended;
        }

        /// <summary>
        /// Shuts down access control for all thread-specific SharedState instances
        /// </summary>
        internal void ShutdownAccess()
        {
            // Shuts down misc before remoting, the same order `EndAccessUnconditional` uses.
            SharedState<MiscThread>.ShutdownAccess();
            SharedState<RemotingThread>.ShutdownAccess();
        }

        #endregion

        #region Event Forwarding
        /// <summary>
        /// Alert event is forwarded to the API broker
        /// </summary>
        public void Alert(Eldelin.Broker.Api.Alert alert)
        {
            // `_apiroot` is set during misc setup in the constructor. `ApiRoot` posts the alert,
            // so this returns before handlers run.
            _apiroot.Alert(alert);
        }
        #endregion
    }
}
