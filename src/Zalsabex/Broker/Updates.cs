/*
 * Two Api.Updates implementations built as MiscThread shared objects. Updates drives the local
 * Zalsabex.Updates instance and copies its state into fields whenever it changes. RemoteUpdates
 * gets its state pushed through NotifyChanged and forwards every command as a message over its
 * client. In both, writes happen inside posted work after WriteBarrier, reads go through Read, and
 * OnChanged raises Changed afterwards.
 */
using System;

using Base;
using Zalsabex.Concurrency;

using Zalsabex.Broker.Api;
using Eldelin.Msg.DistributedBroker;
using Messaging;
using Utils = Base.Utils;

namespace Zalsabex.Broker;

/// <summary>
/// Local update state, mirrored from Zalsabex.Updates onto the MiscThread shared object.
/// </summary>
public class Updates : SharedObject<Updates,MiscThread>, Zalsabex.Broker.Api.Updates {
    readonly Zalsabex.Updates _updates;
    static Event<Action<Zalsabex.Broker.Api.Updates>> ChangedEvent=new Event<Action<Zalsabex.Broker.Api.Updates>>();

    public Updates(State state)
    {
        _updates = Zalsabex.Updates.Instance;

        // When updates are unsupported, no device ids, mode, watching or change handler are set
        // up. The fields then keep their defaults, so IsSupported reads false and AvailableVersion
        // null.
        if(!_updates.IsSupported) 
        {
            return;
        }

        _updates.DeviceId=state.BrokerId.ToString();
        _updates.CoreDeviceId=state.BrokerId.ToString();

        // Mode is applied once now and again each time settings change.
        state.Settings.Changed += (Api.Settings a) => { 
            _updates.Mode=Utils.Parse<Zalsabex.Updates.UpdateMode>(state.Settings.UpdateMode);
        };
        
        _updates.Mode=Utils.Parse<Zalsabex.Updates.UpdateMode>(state.Settings.UpdateMode);
        
        _updates.StartWatching();

        _updates.Changed += (Zalsabex.Updates a) => {
            // The copy runs as posted work, not on the thread raising _updates.Changed. Before the
            // first such change, the mirrored fields hold defaults even when updates are
            // supported.
            Post((Zalsabex.Concurrency.ClientContext clientcx) => {
                WriteBarrier();
                _isdisabled=_updates.IsDisabled;
                _issupported=_updates.IsSupported;
                _status=Utils.Parse<Zalsabex.Broker.Api.UpdateStatus>(_updates.Status);
                _progress=_updates.Progress;
                _availableversion=_updates.AvailableVersion.ToApi();
                
                OnChanged();
            });
        };
    }

    private bool _issupported;
    protected override Updates Copy() { return (Updates)MemberwiseClone(); }
    public bool IsSupported { get { return Read((self) => { return self._issupported; }); } }
    /// <summary>
    /// WasJustUpdated and HasChangeLog are always false here.
    /// </summary>
    public bool WasJustUpdated { get { return Read((self) => { return false; }); } }

    private Zalsabex.Broker.Api.UpdateStatus _status;
    public Zalsabex.Broker.Api.UpdateStatus Status { get { return Read((self) => { return self._status; }); } }
    
    private Int32? _progress;
    public Int32? Progress { get { return Read((self) => { return self._progress; }); } }

    public bool HasChangeLog { get { return Read((self) => { return false; }); } }

    private bool _isdisabled;
    public bool IsDisabled { get { return Read((self) => { return self._isdisabled; }); } }

    /// <summary>
    /// No change log is ever returned: the result is NotFound when supported and NotSupported
    /// otherwise, posted back to the caller's client context.
    /// </summary>
    public void GetChangeLog(ResultCallback<String> cb_result)
    {
        Post((Zalsabex.Concurrency.ClientContext clientcx) => {
            // This reads the mirrored _issupported, so before the first change event the result is
            // NotSupported.
            if(IsSupported) { 
                clientcx.Post(() => {
                    cb_result(Base.Status.NotFound);
                });
            } else {
                clientcx.Post(() => {
                    cb_result(Base.Status.NotSupported);
                });   
            }
        });
    }
    
    /// <summary>
    /// This reads Eldelin.Debug.Version directly rather than a mirrored field.
    /// </summary>
    public Zalsabex.Broker.Api.Version CurrentVersion { get { return Eldelin.Debug.Version.ToApi(); } }
    
    private Zalsabex.Broker.Api.Version _availableversion;
    public Zalsabex.Broker.Api.Version AvailableVersion { get { return Read((self) => { return self._availableversion; }); } }
    
    public void CheckForUpdates()
    {
        // The live IsSupported is checked when the posted work runs, so the command does nothing
        // if updates are unsupported.
        Post(() => { if(_updates.IsSupported) _updates.CheckForUpdates(); });
    }

    public void DownloadAndInstall()
    {
        Post(() => { if(_updates.IsSupported) _updates.DownloadAndInstall(); });
    }

    public void DownloadAndInstallAndRelaunch()
    {
        Post(() => { if(_updates.IsSupported) _updates.DownloadAndInstallAndRelaunch(); });
    }

    public void Relaunch()
    {
        Post(() => { if(_updates.IsSupported) _updates.Relaunch(); });
    }

    internal void OnChanged()
    {
        FireEvent((ChangedEvent),((h) => { h((Zalsabex.Broker.Api.Updates)this); }));
    }

    public event Action<Zalsabex.Broker.Api.Updates> Changed { add { AddHandler(ChangedEvent,value); } remove { RemoveHandler(ChangedEvent,value); } }
}

/// <summary>
/// The state here comes only from NotifyChanged, so it holds defaults until the first push.
/// </summary>
public class RemoteUpdates : SharedObject<RemoteUpdates,MiscThread>, Zalsabex.Broker.Api.Updates
{
    readonly global::Messaging.IMessageClient _client;

    public RemoteUpdates(global::Messaging.IMessageClient client)
    {
        _client = client;
    }

    internal void NotifyChanged(UpdatesChangedResponse r)
    {
        Post(() => {
            WriteBarrier();
            
            _issupported=r.IsSupported;

            try {
                _status=Utils.Parse<Zalsabex.Broker.Api.UpdateStatus>(r.Status);
            } catch {
                Eldelin.Debug.WriteWarning($"[updates/remote] got update status that we don't understand: {r.Status}");
                // An unparsable status becomes the raw value 999 instead of aborting the update,
                // so readers of Status must accept a value that is not a named member.
                _status=(UpdateStatus)999;
            }

            _progress=r.Progress;
            _availableversion=r.AvailableVersion.ToApi();
            _currentversion=r.CurrentVersion.ToApi();

            OnChanged();
        });    
    }
    
    private bool _issupported;
    protected override RemoteUpdates Copy() { return (RemoteUpdates)MemberwiseClone(); }
    public bool IsSupported { get { return Read((self) => { return self._issupported; }); } }
    public bool WasJustUpdated { get { return Read((self) => { return false; }); } }

    private Zalsabex.Broker.Api.UpdateStatus _status;
    public Zalsabex.Broker.Api.UpdateStatus Status { get { return Read((self) => { return self._status; }); } }
    
    private Int32? _progress;
    public Int32? Progress { get { return Read((self) => { return self._progress; }); } }

    public bool HasChangeLog { get { return Read((self) => { return false; }); } }
    /// <summary>
    /// IsDisabled is always false for the remote side.
    /// </summary>
    public bool IsDisabled { get { return Read((self) => { return false; }); } }

    public void GetChangeLog(ResultCallback<String> cb_result)
    {
        Post((Zalsabex.Concurrency.ClientContext clientcx) => {
            // A ChangeLogResponse with a null log gives NotFound, and one with text gives the
            // text. Any other reply gives NotSupported. isf is ignored, so each reply invokes
            // cb_result.
            _client.SendRequest(new GetChangeLogRequest(),delegate(IMessage m,Boolean isf) { 
                var response=(m as ChangeLogResponse);
                
                if(response!=null)
                {
                    String changelog=response.ChangeLog;
                    
                    if(changelog==null) 
                    {
                        clientcx.Post(() => { cb_result(Base.Status.NotFound); });
                    } else {
                        clientcx.Post(() => { cb_result(changelog); });
                    }
                } else {
                    clientcx.Post(() => { cb_result(Base.Status.NotSupported); });   
                }
            });
        });
    }
    
    private Zalsabex.Broker.Api.Version _currentversion;
    public Zalsabex.Broker.Api.Version CurrentVersion { get { return Read((self) => { return self._currentversion; }); } }
    
    private Zalsabex.Broker.Api.Version _availableversion;
    public Zalsabex.Broker.Api.Version AvailableVersion { get { return Read((self) => { return self._availableversion; }); } }
    
    public void CheckForUpdates()
    {
        // The command is sent without a response callback, so replies and failures are not
        // observed here.
        Post(() => { _client.SendRequest(new CheckForUpdatesRequest()); });
    }

    public void DownloadAndInstall()
    {
        Post(() => { _client.SendRequest(new DownloadAndInstallRequest()); });
    }

    public void DownloadAndInstallAndRelaunch()
    {
        Post(() => { _client.SendRequest(new DownloadAndInstallAndRelaunchRequest()); });
    }

    public void Relaunch()
    {
        Post(() => { _client.SendRequest(new RelaunchRequest()); });
    }  

    /// <summary>
    /// As a static field, one Event is shared by every RemoteUpdates instance and passed to the
    /// base class with the instance.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Updates>> ChangedEvent=new Event<Action<Zalsabex.Broker.Api.Updates>>();

    internal void OnChanged()
    {
        FireEvent((ChangedEvent),((h) => { h((Zalsabex.Broker.Api.Updates)this); }));
    }

    public event Action<Zalsabex.Broker.Api.Updates> Changed { add { AddHandler(ChangedEvent,value); } remove { RemoveHandler(ChangedEvent,value); } }
}
