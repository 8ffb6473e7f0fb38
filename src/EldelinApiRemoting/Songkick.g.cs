using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using RBase = Base;

public class Eldelin_Broker_Api_Songkick_Proxy: SharedObject<Eldelin_Broker_Api_Songkick_Proxy, RemotingThread>, IReferenceTypeProxy, Songkick
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_Songkick_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

    protected override Eldelin_Broker_Api_Songkick_Proxy Copy()
    {
        var t = (Eldelin_Broker_Api_Songkick_Proxy)MemberwiseClone();
        return t;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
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
            default: p.Skip(r, ref pos); break;
            }
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid & 0xf)
        {
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    void Songkick.GetArtistEvents(long artistId, ResultCallback<SongkickArtistEvents> cb_result)
    {
        Post(delegate(ClientContext clientcx)
        {
            using (var m = new MemoryStream())
            {
                RemotingUtils.WriteLong(artistId, m);
                _cx.CallMethod(_oid, 1028, m.ToArray(), delegate(Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (SongkickArtistEvents)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<SongkickArtistEvents>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<SongkickArtistEvents>(result)));
                    }
                });
            }
        });
    }
}
