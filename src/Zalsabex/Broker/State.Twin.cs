using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Distributed;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

/// <summary>
/// Broker core state. It owns the misc and remoting threads and builds the API objects on the misc
/// thread.
/// </summary>
public sealed class State
{
    readonly BrokerConfig _config;

    // associated with MiscThread everywhere
    Settings _settings;
    Updates _updates;
    LoadStatus _loadstatus;
    ApiRoot _apiroot;
    FileBrowser.Module _filebrowser;
    bool _remote_enabled;
    Distributed.DistributedBroker _distributedbroker;

    readonly Eldelin.SynchronizationContextThread _miscthread = new("Broker:Misc");
    readonly RemotingClientContext _remotingthread = new RemotingClientContext<RemotingThread>("Broker:Remoting");

    public State(BrokerConfig config)
    {
        // Registers the prefix before any "zalsabex.broker." setting, such as the time zone flag,
        // is requested.
        Zalsabex.BitsManagement.Bits.AddRequestPrefix("zalsabex.broker.");

        _config = config;

        Analytics.EventManager.Instance.AddUserId($"broker:{_config.UniqueId}");

        // the threads and the synchronization context have to initialized 
        // before anything else can run
        PT.Start("start threads"); //PT_LINE1
        _miscthread.Start();
        _remotingthread.Start();
        PT.End(); //PT_LINE1

        // setup SharedState for the threads
        PT.Start("init remoting thread sync0"); //PT_LINE2
        // Each Send blocks until done. The Sync0 steps open mutation on both threads first,
        // because the objects built in the Sync steps need it.
        _remotingthread.Send(_InitRemotingThreadSync0);
        PT.End(); //PT_LINE2

        PT.Start("init misc thread sync0"); //PT_LINE3
        _miscthread.Send(_InitMiscThreadSync0);
        PT.End(); //PT_LINE3

        PT.Start("init remoting thread sync"); //PT_LINE4
        _remotingthread.Send(_InitRemotingThreadSync);
        PT.End(); //PT_LINE4

        PT.Start("init misc thread sync"); //PT_LINE5
        _miscthread.Send(_InitMiscThreadSync);
        PT.End(); //PT_LINE5
    }

    // kick off the asynchronous work on the misc thread
    public void Init()
    {
        PT.Start("init threads async"); //PT_LINE6
        _miscthread.Post(_InitMiscThreadAsync);
        PT.End(); //PT_LINE6
    }

    public void _InitRemotingThreadSync0()
    {
        // Opens mutation for this setup call; the hooks below wrap every later entry on the
        // thread.
        SharedState<RemotingThread>.BeginMutation();

        _remotingthread.BeforeEntry += SharedState<RemotingThread>.BeginMutation;
        _remotingthread.AfterExit += SharedState<RemotingThread>.EndMutation;
    }

    public void _InitRemotingThreadSync()
    {
        // nothing to do yet
    }

    void _InitMiscThreadSync0()
    {
        SharedState<MiscThread>.BeginMutation();

        _miscthread.BeforeEntry += SharedState<MiscThread>.BeginMutation;
        _miscthread.AfterExit += SharedState<MiscThread>.EndMutation;
    }

    void _InitMiscThreadSync()
    {
        PT.Start("init settings"); //PT_LINE7
        _settings = new Settings(this);
        PT.End(); //PT_LINE7

        PT.Start("init updates"); //PT_LINE8
        _updates = new Updates(this);
        PT.End(); //PT_LINE8

        PT.Start("init apibroker"); //PT_LINE9
        _apiroot = new ApiRoot(this);
        PT.End(); //PT_LINE9

        PT.Start("init distbroker"); //PT_LINE10
        _distributedbroker = new Distributed.DistributedBroker(this);
        PT.End(); //PT_LINE10

        PT.Start("init loadstatus"); //PT_LINE11
        _loadstatus = new LoadStatus();
        PT.End(); //PT_LINE11

        PT.Start("constructor filebrowser"); //PT_LINE12
        _filebrowser = new FileBrowser.Module(this);
        PT.End(); //PT_LINE12

        // This must come last: the remoting state is opened only once the misc objects exist.
        PT.Start("thread setup"); //PT_LINE13
        // give the misc thread access to the remoting thread's shared state
        SharedState<RemotingThread>.InitAccess("misc-thread");
        SharedState<RemotingThread>.BeginAccess();
        SharedState<RemotingThread>.FlushEvents();

        // from now on the misc thread also accesses the remoting thread's state around each entry
        _miscthread.BeforeEntry -= SharedState<MiscThread>.BeginMutation;
        _miscthread.AfterExit -= SharedState<MiscThread>.EndMutation;

        // Misc mutation opens before remoting access, and the exit hook releases them in reverse
        // order.
        _miscthread.BeforeEntry += () =>
        {
            SharedState<MiscThread>.BeginMutation();
            SharedState<RemotingThread>.BeginAccess();
            SharedState<RemotingThread>.FlushEvents();
        };
        _miscthread.AfterExit += () =>
        {
            SharedState<RemotingThread>.EndAccess();
            SharedState<MiscThread>.EndMutation();
        };
        PT.End(); //PT_LINE13
    }

    void _InitMiscThreadAsync()
    {
        // the async stuff
        _UpdateSharing();
        _filebrowser.Init();
    }

    void _UpdateSharing()
    {
        // Remote sharing needs both SOOD support in the config and an app type that discovers
        // others.
        bool enable_remote = Config.SoodSupported && AppType.DiscoversOthers;
        if (enable_remote && !_remote_enabled)
        {
            // verify the dependent assembly was actually found
            if (Constants.ProtocolHash == null)
            {
                Eldelin.Debug.WriteWarning("+------------------------------------------------+");
                Eldelin.Debug.WriteWarning("|                                                |");
                Eldelin.Debug.WriteWarning("| Remoting assembly couldn't be loaded. Verify   |");
                Eldelin.Debug.WriteWarning("| Zalsabex.Remoting.targets ran successfully.        |");
                Eldelin.Debug.WriteWarning("|                                                |");
                Eldelin.Debug.WriteWarning("+------------------------------------------------+");
                // Without the remoting assembly, remote stays disabled, and the same check runs on
                // the next call.
                return;
            }
            else
                Eldelin.SOOD.Connection.Instance.Init();
        }

        if (enable_remote && !_remote_enabled)
        {
            // The flag has to change before the distributed broker is enabled or disabled.
            _remote_enabled = true; // set remote enabled before enabling soo connect server!
            _distributedbroker.Enable();
        }

        if (!enable_remote && _remote_enabled)
        {
            _remote_enabled = false; // set remote disabled before disabling soo connect server!
            _distributedbroker.Disable();
        }
    }

    //
    // ************ API thread access ***********
    //
    // This registers the shared state access by its accessor name.
    //
    internal void InitAccess(string accessor_name = null, Action on_stale = null)
    {
        // The accessor registers with both thread states under one name, so either can report it
        // stale.
        SharedState<RemotingThread>.InitAccess(accessor_name, on_stale);
        SharedState<MiscThread>.InitAccess(accessor_name, on_stale);
    }

    // This gives this thread read-access to the shared objects and flushes pending events.
    internal void BeginAccess(List<object> out_mutated_objects = null)
    {
        SharedState<RemotingThread>.BeginAccess(out_mutated_objects);
        SharedState<MiscThread>.BeginAccess(out_mutated_objects);

        SharedState<RemotingThread>.FlushEvents();
        SharedState<MiscThread>.FlushEvents();
    }

    // This ends the previously locked shared state access.
    internal void EndAccessUnconditional()
    {
        // Ends in the reverse order of BeginAccess and ignores whether each end worked.
        SharedState<MiscThread>.MaybeEndAccess();
        SharedState<RemotingThread>.MaybeEndAccess();
    }

    internal void EndAccess()
    {
        // A failed end restarts access, so the loop flushes the events that came in meanwhile and
        // tries again until both ends succeed.
        while (true)
        {
            // retry end-access-and-flush-events until both accesses have ended
            var broker_ended = SharedState<MiscThread>.MaybeEndAccess();
            var remote_ended = SharedState<RemotingThread>.MaybeEndAccess();

            if (broker_ended && remote_ended)
                break;

            BeginAccess();
        }
    }

    internal bool MaybeEndAccess(List<object> out_mutated_objects = null)
    {
        // try to end the access; return true if it worked and false if the access was restarted.
        var ended = true;

        ended &= SharedState<MiscThread>.MaybeEndAccess();
        ended &= SharedState<RemotingThread>.MaybeEndAccess();

        // A failed end leaves the caller inside access again, with pending events already flushed.
        if (!ended)
            BeginAccess(out_mutated_objects);

        return ended;
    }

    internal void ShutdownAccess()
    {
        SharedState<MiscThread>.ShutdownAccess();
        SharedState<RemotingThread>.ShutdownAccess();
    }

    public Settings Settings => _settings;
    public AppType AppType => Config.AppType;
    public Eldelin.SynchronizationContextThread MiscThread => _miscthread;
    public RemotingClientContext RemotingThread => _remotingthread;
    public BrokerConfig Config => _config;
    public Updates Updates => _updates;
    public Api.DistributedBroker DistributedBroker => _distributedbroker;
    public Eldelin.NetworkReachability NetworkReachability => Eldelin.NetworkReachability.Instance;
    public SystemNotification SystemNotification => SystemNotification.Instance;
    public LoadStatus LoadStatus => _loadstatus;
    public Guid BrokerId => _config.UniqueId;
    public Root ApiRoot => _apiroot;
    public FileBrowser.Module FileBrowser => _filebrowser;

    public void Alert(Alert alert)
    {
        _apiroot.Alert(alert);
    }
}
