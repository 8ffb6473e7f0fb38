/*
 * Connects the broker's TransportTrack type to the remoting context. Proxies are created and
 * filled for remote object ids, and local tracks are serialized as tag/value pairs.
 */
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_TransportTrack_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TransportTrack_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TransportTrack_Proxy(_cx, oid);
    }
    /// <summary>
    /// Delegates to the proxy, which reads the mapped properties from r and advances pos.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TransportTrack_Proxy o = (Eldelin_Broker_Api_TransportTrack_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Value fields are skipped when they equal their default, so ProfileId at its default,
    /// IsCurrent false and SecondsPlayed 0 send nothing. PlaylistItemId and LastPlayed are sent
    /// whenever they hold a value, so a PlaylistItemId of 0 still goes out. The track itself is
    /// written as an object reference, and the output always ends with tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.TransportTrack o = (Zalsabex.Broker.Api.TransportTrack)obj;
        if (o.ProfileId != default(Sooid))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(o.ProfileId, stream);
        }
        if (o.Track != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Track, stream, false);
        }
        if (o.IsCurrent != default(bool))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.IsCurrent, stream);
        }
        if (o.PlaylistItemId.HasValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalLong(o.PlaylistItemId, stream);
        }
        if (o.LastPlayed.HasValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalDateTime(o.LastPlayed, stream);
        }
        if (o.SecondsPlayed != default(int))
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(o.SecondsPlayed, stream);
        }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// With no method cases, any id reaches the default branch and throws MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.TransportTrack o = (Zalsabex.Broker.Api.TransportTrack)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
