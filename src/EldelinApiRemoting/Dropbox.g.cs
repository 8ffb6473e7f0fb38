using System;
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using RBase = Base;

public class Eldelin_Broker_Api_Dropbox_Proxy: SharedObject<Eldelin_Broker_Api_Dropbox_Proxy, RemotingThread>, IReferenceTypeProxy, Dropbox
{
    private static Event<Action<Dropbox>> Eldelin_Broker_Api_Dropbox_ChangedEvent = new Event<Action<Dropbox>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_Dropbox_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

    protected override Eldelin_Broker_Api_Dropbox_Proxy Copy()
    {
        var t = (Eldelin_Broker_Api_Dropbox_Proxy)MemberwiseClone();
        return t;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    private LoginStatus _backing__Eldelin_Broker_Api_Dropbox_loginstatus;
    private string _backing__Eldelin_Broker_Api_Dropbox_username;
    private string _backing__Eldelin_Broker_Api_Dropbox_authentication;
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Dropbox_loginstatus = 0;
        _backing__Eldelin_Broker_Api_Dropbox_username = null;
        _backing__Eldelin_Broker_Api_Dropbox_authentication = null;
    }
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1: _backing__Eldelin_Broker_Api_Dropbox_loginstatus = (LoginStatus)RemotingUtils.ReadInteger(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_Dropbox_username = RemotingUtils.ReadString(r, ref pos); break;
            case 3: _backing__Eldelin_Broker_Api_Dropbox_authentication = RemotingUtils.ReadString(r, ref pos); break;
            default: p.Skip(r, ref pos); break;
            }
        }
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_Dropbox_ChangedEvent, h => h(this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid & 0xf)
        {
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event Action<Dropbox> Dropbox.Changed { add { AddHandler(Eldelin_Broker_Api_Dropbox_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_Dropbox_ChangedEvent, value); } }

    void Dropbox.GetAuthenticationUrl(ResultCallback<string> cb_result)
    {
        Post(delegate(ClientContext clientcx)
        {
            using (var m = new MemoryStream())
            {
                _cx.CallMethod(_oid, 1029, m.ToArray(), delegate(Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = RemotingUtils.ReadString(v, ref r);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(result)));
                    }
                });
            }
        });
    }

    void Dropbox.Authenticate(string code, ResultCallback cb_result)
    {
        Post(delegate(ClientContext clientcx)
        {
            using (var m = new MemoryStream())
            {
                RemotingUtils.WriteString(code, m);
                _cx.CallMethod(_oid, 1030, m.ToArray(), delegate(Result<byte[]> result)
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    void Dropbox.ClearAuthentication()
    {
        Post(delegate(ClientContext clientcx)
        {
            using (var m = new MemoryStream())
            {
                _cx.CallMethod(_oid, 1031, m.ToArray());
            }
        });
    }

    void Dropbox.RetryAuthentication()
    {
        Post(delegate(ClientContext clientcx)
        {
            using (var m = new MemoryStream())
            {
                _cx.CallMethod(_oid, 1032, m.ToArray());
            }
        });
    }

    LoginStatus Dropbox.LoginStatus { get { return base.Read(player => player._backing__Eldelin_Broker_Api_Dropbox_loginstatus); } }
    string Dropbox.Username { get { return base.Read(player => player._backing__Eldelin_Broker_Api_Dropbox_username); } }
    string Dropbox.Authentication { get { return base.Read(player => player._backing__Eldelin_Broker_Api_Dropbox_authentication); } }
}
