using System;
using System.IO;

using Base;
using Messaging;

using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;


public class Zalsabex_Broker_Api_Broker_Proxy : SharedObject<Zalsabex_Broker_Api_Broker_Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Broker
{
    private static Event<System.Action <Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>> Zalsabex_Broker_Api_Broker_AlertIssuedEvent = new Event<System.Action <Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>();

    private static Event<System.Action <Zalsabex.Broker.Api.Broker>> Zalsabex_Broker_Api_Broker_ChangedEvent = new Event<System.Action <Zalsabex.Broker.Api.Broker>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    
    private Zalsabex.Broker.Api.Settings _backing__Zalsabex_Broker_Api_Broker_settings = null;
    
    private System.Guid _backing__Zalsabex_Broker_Api_Broker_machineid = default (System.Guid);
    
    private string _backing__Zalsabex_Broker_Api_Broker_platform = null;
    
    private bool _backing__Zalsabex_Broker_Api_Broker_is64bit = false;
    
    private System.Guid _backing__Zalsabex_Broker_Api_Broker_brokerid = default (System.Guid);
    
    private string _backing__Zalsabex_Broker_Api_Broker_firmwaredisplayversion = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_roonosdisplayversion = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_vendorsoftwaredisplayversion = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_hardwareserialnumber = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_hardwarevendor = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_hardwaremodel = null;
    
    private string _backing__Zalsabex_Broker_Api_Broker_name = null;
    
    private bool _backing__Zalsabex_Broker_Api_Broker_ismissingcodecs = false;
    
    private Zalsabex.Broker.Api.NetworkStatus _backing__Zalsabex_Broker_Api_Broker_networkstatus = null;
    
    private Zalsabex.Broker.Api.Locations _backing__Zalsabex_Broker_Api_Broker_locations = null;
    
    private Zalsabex.Broker.Api.Transport _backing__Zalsabex_Broker_Api_Broker_transport = null;
    
    private Zalsabex.Broker.Api.Mobile _backing__Zalsabex_Broker_Api_Broker_mobile = null;
    
    private Zalsabex.Broker.Api.Library _backing__Zalsabex_Broker_Api_Broker_library = null;
    
    private Zalsabex.Broker.Api.Images _backing__Zalsabex_Broker_Api_Broker_images = null;
    
    private Zalsabex.Broker.Api.Accounts _backing__Zalsabex_Broker_Api_Broker_accounts = null;
    
    private Zalsabex.Broker.Api.Tidal _backing__Zalsabex_Broker_Api_Broker_tidal = null;
    
    private Zalsabex.Broker.Api.Qobuz _backing__Zalsabex_Broker_Api_Broker_qobuz = null;
    
    private Zalsabex.Broker.Api.KKBox _backing__Zalsabex_Broker_Api_Broker_kkbox = null;
    
    private Zalsabex.Broker.Api.Zenvenex _backing__Zalsabex_Broker_Api_Broker_zenvenex = null;
    
    private Zalsabex.Broker.Api.Dropbox _backing__Zalsabex_Broker_Api_Broker_dropbox = null;
    
    private Zalsabex.Broker.Api.Radio _backing__Zalsabex_Broker_Api_Broker_radio = null;
    
    private Zalsabex.Broker.Api.RemoteImport _backing__Zalsabex_Broker_Api_Broker_remoteimport = null;
    
    private Zalsabex.Broker.Api.Metadata _backing__Zalsabex_Broker_Api_Broker_metadata = null;
    
    private Zalsabex.Broker.Api.Songkick _backing__Zalsabex_Broker_Api_Broker_songkick = null;
    
    private Zalsabex.Broker.Api.BackgroundWork _backing__Zalsabex_Broker_Api_Broker_backgroundwork = null;
    
    private Zalsabex.Broker.Api.LoadStatus _backing__Zalsabex_Broker_Api_Broker_loadstatus = null;
    
    private Zalsabex.Broker.Api.ClientData _backing__Zalsabex_Broker_Api_Broker_clientdata = null;
    
    private Zalsabex.Broker.Api.Backups _backing__Zalsabex_Broker_Api_Broker_backups = null;
    
    private Zalsabex.Broker.Api.FileBrowser _backing__Zalsabex_Broker_Api_Broker_filebrowser = null;
    
    private Zalsabex.Broker.Api.Messaging _backing__Zalsabex_Broker_Api_Broker_messaging = null;
    
    private Zalsabex.Broker.Api.Sharing _backing__Zalsabex_Broker_Api_Broker_sharing = null;
    
    private Zalsabex.Broker.Api.ZalsabexApi _backing__Zalsabex_Broker_Api_Broker_roonapi = null;
    
    private Zalsabex.Broker.Api.Updates _backing__Zalsabex_Broker_Api_Broker_updates = null;
    
    private Zalsabex.Broker.Api.AppType _backing__Zalsabex_Broker_Api_Broker_apptype = null;
    
    private bool _backing__Zalsabex_Broker_Api_Broker_remotelocaltimezonesupported = false;
    
    private System.Nullable<System.DateTime> _backing__Zalsabex_Broker_Api_Broker_remotelocaldatetime = default (System.Nullable<System.DateTime>);
    
    private bool _backing__Zalsabex_Broker_Api_Broker_iszalsabexessentials = false;

    internal Zalsabex_Broker_Api_Broker_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Zalsabex_Broker_Api_Broker_Proxy Copy()
    {
        Zalsabex_Broker_Api_Broker_Proxy self = (Zalsabex_Broker_Api_Broker_Proxy) this.MemberwiseClone();
        return self;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx;} }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
        _backing__Zalsabex_Broker_Api_Broker_settings = null;
        
        _backing__Zalsabex_Broker_Api_Broker_machineid = default (System.Guid);
        
        _backing__Zalsabex_Broker_Api_Broker_platform = null;
        
        _backing__Zalsabex_Broker_Api_Broker_is64bit = false;
        
        _backing__Zalsabex_Broker_Api_Broker_brokerid = default (System.Guid);
        
        _backing__Zalsabex_Broker_Api_Broker_firmwaredisplayversion = null;
        
        _backing__Zalsabex_Broker_Api_Broker_roonosdisplayversion = null;
        
        _backing__Zalsabex_Broker_Api_Broker_vendorsoftwaredisplayversion = null;
        
        _backing__Zalsabex_Broker_Api_Broker_hardwareserialnumber = null;
        
        _backing__Zalsabex_Broker_Api_Broker_hardwarevendor = null;
        
        _backing__Zalsabex_Broker_Api_Broker_hardwaremodel = null;
        
        _backing__Zalsabex_Broker_Api_Broker_name = null;
        
        _backing__Zalsabex_Broker_Api_Broker_ismissingcodecs = false;
        
        _backing__Zalsabex_Broker_Api_Broker_networkstatus = null;
        
        _backing__Zalsabex_Broker_Api_Broker_locations = null;
        
        _backing__Zalsabex_Broker_Api_Broker_transport = null;
        
        _backing__Zalsabex_Broker_Api_Broker_mobile = null;
        
        _backing__Zalsabex_Broker_Api_Broker_library = null;
        
        _backing__Zalsabex_Broker_Api_Broker_images = null;
        
        _backing__Zalsabex_Broker_Api_Broker_accounts = null;
        
        _backing__Zalsabex_Broker_Api_Broker_tidal = null;
        
        _backing__Zalsabex_Broker_Api_Broker_qobuz = null;
        
        _backing__Zalsabex_Broker_Api_Broker_kkbox = null;
        
        _backing__Zalsabex_Broker_Api_Broker_zenvenex = null;
        
        _backing__Zalsabex_Broker_Api_Broker_dropbox = null;
        
        _backing__Zalsabex_Broker_Api_Broker_radio = null;
        
        _backing__Zalsabex_Broker_Api_Broker_remoteimport = null;
        
        _backing__Zalsabex_Broker_Api_Broker_metadata = null;
        
        _backing__Zalsabex_Broker_Api_Broker_songkick = null;
        
        _backing__Zalsabex_Broker_Api_Broker_backgroundwork = null;
        
        _backing__Zalsabex_Broker_Api_Broker_loadstatus = null;
        
        _backing__Zalsabex_Broker_Api_Broker_clientdata = null;
        
        _backing__Zalsabex_Broker_Api_Broker_backups = null;
        
        _backing__Zalsabex_Broker_Api_Broker_filebrowser = null;
        
        _backing__Zalsabex_Broker_Api_Broker_messaging = null;
        
        _backing__Zalsabex_Broker_Api_Broker_sharing = null;
        
        _backing__Zalsabex_Broker_Api_Broker_roonapi = null;
        
        _backing__Zalsabex_Broker_Api_Broker_updates = null;
        
        _backing__Zalsabex_Broker_Api_Broker_apptype = null;
        
        _backing__Zalsabex_Broker_Api_Broker_remotelocaltimezonesupported = false;
        
        _backing__Zalsabex_Broker_Api_Broker_remotelocaldatetime = default (System.Nullable<System.DateTime>);
        
        _backing__Zalsabex_Broker_Api_Broker_iszalsabexessentials = false;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            this.WriteBarrier(false);
            Reset();
        }
        
        int rid;
        while ((rid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var prop = props[rid];
            
            switch (prop.LocalId)
            {
            case 1:
                _backing__Zalsabex_Broker_Api_Broker_settings = (Zalsabex.Broker.Api.Settings) _cx.GetObject(r, ref pos);
                break;
            
            case 2:
                _backing__Zalsabex_Broker_Api_Broker_machineid = RemotingUtils.ReadGuid(r, ref pos);
                break;
            
            case 3:
                _backing__Zalsabex_Broker_Api_Broker_platform = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 4:
                _backing__Zalsabex_Broker_Api_Broker_is64bit = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            
            case 5:
                _backing__Zalsabex_Broker_Api_Broker_brokerid = RemotingUtils.ReadGuid(r, ref pos);
                break;
            
            case 6:
                _backing__Zalsabex_Broker_Api_Broker_firmwaredisplayversion = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 7:
                _backing__Zalsabex_Broker_Api_Broker_roonosdisplayversion = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 8:
                _backing__Zalsabex_Broker_Api_Broker_vendorsoftwaredisplayversion = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 9:
                _backing__Zalsabex_Broker_Api_Broker_hardwareserialnumber = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 10:
                _backing__Zalsabex_Broker_Api_Broker_hardwarevendor = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 11:
                _backing__Zalsabex_Broker_Api_Broker_hardwaremodel = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 12:
                _backing__Zalsabex_Broker_Api_Broker_name = RemotingUtils.ReadString(r, ref pos);
                break;
            
            case 13:
                _backing__Zalsabex_Broker_Api_Broker_ismissingcodecs = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            
            case 14:
                _backing__Zalsabex_Broker_Api_Broker_networkstatus = (Zalsabex.Broker.Api.NetworkStatus) _cx.GetObject(r, ref pos);
                break;
            
            case 15:
                _backing__Zalsabex_Broker_Api_Broker_locations = (Zalsabex.Broker.Api.Locations) _cx.GetObject(r, ref pos);
                break;
            
            case 16:
                _backing__Zalsabex_Broker_Api_Broker_transport = (Zalsabex.Broker.Api.Transport) _cx.GetObject(r, ref pos);
                break;
            
            case 17:
                _backing__Zalsabex_Broker_Api_Broker_mobile = (Zalsabex.Broker.Api.Mobile) _cx.GetObject(r, ref pos);
                break;
            
            case 18:
                _backing__Zalsabex_Broker_Api_Broker_library = (Zalsabex.Broker.Api.Library) _cx.GetObject(r, ref pos);
                break;
            
            case 19:
                _backing__Zalsabex_Broker_Api_Broker_images = (Zalsabex.Broker.Api.Images) _cx.GetObject(r, ref pos);
                break;
            
            case 20:
                _backing__Zalsabex_Broker_Api_Broker_accounts = (Zalsabex.Broker.Api.Accounts) _cx.GetObject(r, ref pos);
                break;
            
            case 21:
                _backing__Zalsabex_Broker_Api_Broker_tidal = (Zalsabex.Broker.Api.Tidal) _cx.GetObject(r, ref pos);
                break;
            
            case 22:
                _backing__Zalsabex_Broker_Api_Broker_qobuz = (Zalsabex.Broker.Api.Qobuz) _cx.GetObject(r, ref pos);
                break;
            
            case 23:
                _backing__Zalsabex_Broker_Api_Broker_kkbox = (Zalsabex.Broker.Api.KKBox) _cx.GetObject(r, ref pos);
                break;
            
            case 24:
                _backing__Zalsabex_Broker_Api_Broker_zenvenex = (Zalsabex.Broker.Api.Zenvenex) _cx.GetObject(r, ref pos);
                break;
            
            case 25:
                _backing__Zalsabex_Broker_Api_Broker_dropbox = (Zalsabex.Broker.Api.Dropbox) _cx.GetObject(r, ref pos);
                break;
            
            case 26:
                _backing__Zalsabex_Broker_Api_Broker_radio = (Zalsabex.Broker.Api.Radio) _cx.GetObject(r, ref pos);
                break;
            
            case 27:
                _backing__Zalsabex_Broker_Api_Broker_remoteimport = (Zalsabex.Broker.Api.RemoteImport) _cx.GetObject(r, ref pos);
                break;
            
            case 28:
                _backing__Zalsabex_Broker_Api_Broker_metadata = (Zalsabex.Broker.Api.Metadata) _cx.GetObject(r, ref pos);
                break;
            
            case 29:
                _backing__Zalsabex_Broker_Api_Broker_songkick = (Zalsabex.Broker.Api.Songkick) _cx.GetObject(r, ref pos);
                break;
            
            case 30:
                _backing__Zalsabex_Broker_Api_Broker_backgroundwork = (Zalsabex.Broker.Api.BackgroundWork) _cx.GetObject(r, ref pos);
                break;
            
            case 31:
                _backing__Zalsabex_Broker_Api_Broker_loadstatus = (Zalsabex.Broker.Api.LoadStatus) _cx.GetObject(r, ref pos);
                break;
            
            case 32:
                _backing__Zalsabex_Broker_Api_Broker_clientdata = (Zalsabex.Broker.Api.ClientData) _cx.GetObject(r, ref pos);
                break;
            
            case 33:
                _backing__Zalsabex_Broker_Api_Broker_backups = (Zalsabex.Broker.Api.Backups) _cx.GetObject(r, ref pos);
                break;
            
            case 34:
                _backing__Zalsabex_Broker_Api_Broker_filebrowser = (Zalsabex.Broker.Api.FileBrowser) _cx.GetObject(r, ref pos);
                break;
            
            case 35:
                _backing__Zalsabex_Broker_Api_Broker_messaging = (Zalsabex.Broker.Api.Messaging) _cx.GetObject(r, ref pos);
                break;
            
            case 36:
                _backing__Zalsabex_Broker_Api_Broker_sharing = (Zalsabex.Broker.Api.Sharing) _cx.GetObject(r, ref pos);
                break;
            
            case 37:
                _backing__Zalsabex_Broker_Api_Broker_roonapi = (Zalsabex.Broker.Api.ZalsabexApi) _cx.GetObject(r, ref pos);
                break;
            
            case 38:
                _backing__Zalsabex_Broker_Api_Broker_updates = (Zalsabex.Broker.Api.Updates) _cx.GetObject(r, ref pos);
                break;
            
            case 39:
                _backing__Zalsabex_Broker_Api_Broker_apptype = (Zalsabex.Broker.Api.AppType) _cx.GetObject(r, ref pos);
                break;
            
            case 40:
                _backing__Zalsabex_Broker_Api_Broker_remotelocaltimezonesupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            
            case 41:
                _backing__Zalsabex_Broker_Api_Broker_remotelocaldatetime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                break;
            
            case 42:
                _backing__Zalsabex_Broker_Api_Broker_iszalsabexessentials = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            
            default:
                prop.Skip(r, ref pos);
                break;
            }
        }

        if (!initial)
        {
            var evt = Zalsabex_Broker_Api_Broker_ChangedEvent;
            FireEvent(evt, h => h((Zalsabex.Broker.Api.Broker) this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {
        
        case 4:
            
            {
                Zalsabex.Broker.Api.Alert arg2 = (Zalsabex.Broker.Api.Alert) _cx.GetObject(r, ref pos);
                
                var evt = Zalsabex_Broker_Api_Broker_AlertIssuedEvent;
                FireEvent(evt, h => h((Zalsabex.Broker.Api.Broker) this, arg2));
            }
            
            break;
        

        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    
    event System.Action <Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert> Zalsabex.Broker.Api.Broker.AlertIssued { 
        add { AddHandler(Zalsabex_Broker_Api_Broker_AlertIssuedEvent, value); } 
        remove { RemoveHandler(Zalsabex_Broker_Api_Broker_AlertIssuedEvent, value); } 
    }
    
    event System.Action <Zalsabex.Broker.Api.Broker> Zalsabex.Broker.Api.Broker.Changed { 
        add { AddHandler(Zalsabex_Broker_Api_Broker_ChangedEvent, value); } 
        remove { RemoveHandler(Zalsabex_Broker_Api_Broker_ChangedEvent, value); } 
    }
    
    void Zalsabex.Broker.Api.Broker.Relaunch()
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 3, outp.ToArray());
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.Exit()
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 4, outp.ToArray());
            }
        });
    }

    void Zalsabex.Broker.Api.Broker.AcceptSqliteMigration(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 5, outp.ToArray(), (Base.Result<byte[]> result) => 
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }
    void Zalsabex.Broker.Api.Broker.DeclineSqliteMigration(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 6, outp.ToArray(), (Base.Result<byte[]> result) => 
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    void Zalsabex.Broker.Api.Broker.Alert(Zalsabex.Broker.Api.Alert alert)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.PutObject((object)alert, outp, false);
                _cx.CallMethod(_oid, 7, outp.ToArray());
            }
        });
    }

    void Zalsabex.Broker.Api.Broker.NetworkPing(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 8, outp.ToArray(), (Base.Result<byte[]> result) => 
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.GCCollect()
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 9, outp.ToArray());
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.SetRemoteLocalTimeZone(string iso_time, double utc_offset_minutes)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                RemotingUtils.WriteString(iso_time, outp);
                RemotingUtils.WriteDouble(utc_offset_minutes, outp);

                _cx.CallMethod(_oid, 10, outp.ToArray());
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.SetPlaybackReferrer(Sooid zoneId, string page, string element)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                RemotingUtils.WriteSooid(zoneId, outp);
                RemotingUtils.WriteString(page, outp);
                RemotingUtils.WriteString(element, outp);

                _cx.CallMethod(_oid, 11, outp.ToArray());
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.SetPlaySource(Sooid zoneId, string playSource)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                RemotingUtils.WriteSooid(zoneId, outp);
                RemotingUtils.WriteString(playSource, outp);

                _cx.CallMethod(_oid, 12, outp.ToArray());
            }
        });
    }

    System.Collections.Generic.IList<string> Zalsabex.Broker.Api.Broker.GetActiveAnalyticsContextIds()
    {
        throw new RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
    }
    
    void Zalsabex.Broker.Api.Broker.GetAnalyticsContextIdsAsync(Base.ResultCallback<System.Collections.Generic.IList<string>> cb)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 14, outp.ToArray(), (Base.Result<byte[]> result) => 
                {
                    if (result.IsSuccess)
                    {
                        int rpos = 0;
                        byte[] r = result.Value;
                        
                        RemotingUtils.ReadInteger(r, ref rpos);

                        
                        int ac = RemotingUtils.ReadInteger(r, ref rpos);
                            System.Collections.Generic.IList<string> ret = new System.Collections.Generic.List<string>(ac);
                        for (int i = 0; i < ac; i++)
                        {
                            string ae = RemotingUtils.ReadString(r, ref rpos);
                            ret.Add(ae);
                        }
                        
                        if (cb != null) clientcx.Post(() => cb(new Result<System.Collections.Generic.IList<string>>(ret)));
                    }
                    else
                    {
                        if (cb != null) clientcx.Post(() => cb(new Result<System.Collections.Generic.IList<string>>(result)));
                    }
                });
            }
        });
    }

    void Zalsabex.Broker.Api.Broker.OpenDesktopAppContext()
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                _cx.CallMethod(_oid, 15, outp.ToArray());
            }
        });
    }
    
    void Zalsabex.Broker.Api.Broker.SetLibraryActionSource(string page)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                RemotingUtils.WriteString(page, outp);

                _cx.CallMethod(_oid, 16, outp.ToArray());
            }
        });
    }

    void Zalsabex.Broker.Api.Broker.ResolveTinySooidsAsync(System.Collections.Generic.IList<long> tinySooidValues, Base.ResultCallback<System.Collections.Generic.IList<string>> cb)
    {
        Post(clientcx =>
        {
            
            using (MemoryStream outp = new MemoryStream())
            {
                int argslen = RemotingUtils.BeginLengthPrefix(outp);
                RemotingUtils.WriteInteger((tinySooidValues).Count, outp);

                foreach (var mk in tinySooidValues)
                {
                    RemotingUtils.WriteLong(mk, outp);
                }
                RemotingUtils.EndLengthPrefix(outp, argslen);
                _cx.CallMethod(_oid, 17, outp.ToArray(), (Base.Result<byte[]> result) => 
                {
                    if (result.IsSuccess)
                    {
                        int rpos = 0;
                        byte[] r = result.Value;
                        
                        RemotingUtils.ReadInteger(r, ref rpos);

                        
                        int ac = RemotingUtils.ReadInteger(r, ref rpos);
                            System.Collections.Generic.IList<string> ret = new System.Collections.Generic.List<string>(ac);
                        for (int i = 0; i < ac; i++)
                        {
                            string ae = RemotingUtils.ReadString(r, ref rpos);
                            ret.Add(ae);
                        }
                        
                        if (cb != null) clientcx.Post(() => cb(new Result<System.Collections.Generic.IList<string>>(ret)));
                    }
                    else
                    {
                        if (cb != null) clientcx.Post(() => cb(new Result<System.Collections.Generic.IList<string>>(result)));
                    }
                });
            }
        });
    }
    
    Zalsabex.Broker.Api.Settings Zalsabex.Broker.Api.Broker.Settings { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_settings); } }
 
    System.Guid Zalsabex.Broker.Api.Broker.MachineId { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_machineid); } }
 
    string Zalsabex.Broker.Api.Broker.Platform { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_platform); } }
 
    bool Zalsabex.Broker.Api.Broker.Is64Bit { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_is64bit); } }
 
    System.Guid Zalsabex.Broker.Api.Broker.BrokerId { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_brokerid); } }
 
    string Zalsabex.Broker.Api.Broker.FirmwareDisplayVersion { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_firmwaredisplayversion); } }
 
    string Zalsabex.Broker.Api.Broker.ZalsabexOSDisplayVersion { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_roonosdisplayversion); } }
 
    string Zalsabex.Broker.Api.Broker.VendorSoftwareDisplayVersion { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_vendorsoftwaredisplayversion); } }
 
    string Zalsabex.Broker.Api.Broker.HardwareSerialNumber { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_hardwareserialnumber); } }
 
    string Zalsabex.Broker.Api.Broker.HardwareVendor { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_hardwarevendor); } }
 
    string Zalsabex.Broker.Api.Broker.HardwareModel { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_hardwaremodel); } }
 
    string Zalsabex.Broker.Api.Broker.Name { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_name); } }
 
    bool Zalsabex.Broker.Api.Broker.IsMissingCodecs { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_ismissingcodecs); } }
 
    Zalsabex.Broker.Api.NetworkStatus Zalsabex.Broker.Api.Broker.NetworkStatus { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_networkstatus); } }
 
    Zalsabex.Broker.Api.Locations Zalsabex.Broker.Api.Broker.Locations { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_locations); } }
 
    Zalsabex.Broker.Api.Transport Zalsabex.Broker.Api.Broker.Transport { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_transport); } }
 
    Zalsabex.Broker.Api.Mobile Zalsabex.Broker.Api.Broker.Mobile { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_mobile); } }
 
    Zalsabex.Broker.Api.Library Zalsabex.Broker.Api.Broker.Library { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_library); } }
 
    Zalsabex.Broker.Api.Images Zalsabex.Broker.Api.Broker.Images { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_images); } }
 
    Zalsabex.Broker.Api.Accounts Zalsabex.Broker.Api.Broker.Accounts { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_accounts); } }
 
    Zalsabex.Broker.Api.Tidal Zalsabex.Broker.Api.Broker.Tidal { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_tidal); } }
 
    Zalsabex.Broker.Api.Qobuz Zalsabex.Broker.Api.Broker.Qobuz { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_qobuz); } }
 
    Zalsabex.Broker.Api.KKBox Zalsabex.Broker.Api.Broker.KKBox { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_kkbox); } }
 
    Zalsabex.Broker.Api.Zenvenex Zalsabex.Broker.Api.Broker.Zenvenex { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_zenvenex); } }
 
    Zalsabex.Broker.Api.Dropbox Zalsabex.Broker.Api.Broker.Dropbox { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_dropbox); } }
 
    Zalsabex.Broker.Api.Radio Zalsabex.Broker.Api.Broker.Radio { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_radio); } }
 
    Zalsabex.Broker.Api.RemoteImport Zalsabex.Broker.Api.Broker.RemoteImport { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_remoteimport); } }
 
    Zalsabex.Broker.Api.Metadata Zalsabex.Broker.Api.Broker.Metadata { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_metadata); } }
 
    Zalsabex.Broker.Api.Songkick Zalsabex.Broker.Api.Broker.Songkick { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_songkick); } }
 
    Zalsabex.Broker.Api.BackgroundWork Zalsabex.Broker.Api.Broker.BackgroundWork { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_backgroundwork); } }
 
    Zalsabex.Broker.Api.LoadStatus Zalsabex.Broker.Api.Broker.LoadStatus { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_loadstatus); } }
 
    Zalsabex.Broker.Api.ClientData Zalsabex.Broker.Api.Broker.ClientData { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_clientdata); } }
 
    Zalsabex.Broker.Api.Backups Zalsabex.Broker.Api.Broker.Backups { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_backups); } }
 
    Zalsabex.Broker.Api.FileBrowser Zalsabex.Broker.Api.Broker.FileBrowser { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_filebrowser); } }
 
    Zalsabex.Broker.Api.Messaging Zalsabex.Broker.Api.Broker.Messaging { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_messaging); } }
 
    Zalsabex.Broker.Api.Sharing Zalsabex.Broker.Api.Broker.Sharing { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_sharing); } }
 
    Zalsabex.Broker.Api.ZalsabexApi Zalsabex.Broker.Api.Broker.ZalsabexApi { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_roonapi); } }
 
    Zalsabex.Broker.Api.Updates Zalsabex.Broker.Api.Broker.Updates { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_updates); } }
 
    Zalsabex.Broker.Api.AppType Zalsabex.Broker.Api.Broker.AppType { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_apptype); } }
 
    bool Zalsabex.Broker.Api.Broker.RemoteLocalTimeZoneSupported { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_remotelocaltimezonesupported); } }
 
    System.Nullable<System.DateTime> Zalsabex.Broker.Api.Broker.RemoteLocalDateTime { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_remotelocaldatetime); } }
 
    bool Zalsabex.Broker.Api.Broker.IsZalsabexEssentials { get { return Read(self => self._backing__Zalsabex_Broker_Api_Broker_iszalsabexessentials); } }
}
