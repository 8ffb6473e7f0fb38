using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

public class Zalsabex_Broker_Api_TransportItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_TransportItem_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TransportItem_Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TransportItem_Proxy proxy = (Eldelin_Broker_Api_TransportItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.TransportItem o = (Zalsabex.Broker.Api.TransportItem)obj;
        if (o.TransportItemId != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(o.TransportItemId, stream);
        }
        if (o.Tracks != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject((object)o.Tracks, stream, false);
        }
        if (o.IsCurrent) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.IsCurrent, stream);
        }
        if (o.IsFromSwim) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(o.IsFromSwim, stream);
        }
        if (o.IsThumbsUp) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(o.IsThumbsUp, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.TransportItem o = (Zalsabex.Broker.Api.TransportItem)obj;
        switch ((Zalsabex_Broker_Api_TransportItem_Remoting)methodid) {
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

enum Zalsabex_Broker_Api_TransportItem_Remoting {
}

public class Zalsabex_Broker_Api_TransportTrack_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_TransportTrack_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TransportTrack_Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TransportTrack_Proxy proxy = (Eldelin_Broker_Api_TransportTrack_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.TransportTrack o = (Zalsabex.Broker.Api.TransportTrack)obj;
        if (o.ProfileId != default(System.Sooid)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(o.ProfileId, stream);
        }
        if (o.Track != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject((object)o.Track, stream, false);
        }
        if (o.IsCurrent) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.IsCurrent, stream);
        }
        if (o.PlaylistItemId.HasValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalLong(o.PlaylistItemId, stream);
        }
        if (o.LastPlayed.HasValue) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalDateTime(o.LastPlayed, stream);
        }
        if (o.SecondsPlayed != 0) {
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

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.TransportTrack o = (Zalsabex.Broker.Api.TransportTrack)obj;
        switch ((Zalsabex_Broker_Api_TransportTrack_Remoting)methodid) {
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

enum Zalsabex_Broker_Api_TransportTrack_Remoting {
}

public class Zalsabex_Broker_Api_Queue_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Queue_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Queue_Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Queue_Proxy proxy = (Eldelin_Broker_Api_Queue_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Queue o = (Zalsabex.Broker.Api.Queue)obj;
        if (o.Zone != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject((object)o.Zone, stream, false);
        }
        if (o.CurrentItemIndex.HasValue) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger(o.CurrentItemIndex, stream);
        }
        if (o.LengthSeconds != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(o.LengthSeconds, stream);
        }
        if (o.Count != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(o.Count, stream);
        }
        if (o.LengthSecondsRemaining != 0) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(o.LengthSecondsRemaining, stream);
        }
        if (o.TrackCountRemaining != 0) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(o.TrackCountRemaining, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Queue o = (Zalsabex.Broker.Api.Queue)obj;
        switch ((Zalsabex_Broker_Api_Queue_Remoting)methodid) {
        case Zalsabex_Broker_Api_Queue_Remoting.Play_0:
            {
                Zalsabex.Broker.Api.TransportItem val_item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                o.Play(val_item);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.Play_1:
            {
                Zalsabex.Broker.Api.TransportTrack val_track = (Zalsabex.Broker.Api.TransportTrack)_cx.GetObject(r, ref pos);
                o.Play(val_track);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.PlayFromHere_0:
            {
                Zalsabex.Broker.Api.TransportItem val_item = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                o.PlayFromHere(val_item);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.PlayFromHere_1:
            {
                Zalsabex.Broker.Api.TransportTrack val_trackIC = (Zalsabex.Broker.Api.TransportTrack)_cx.GetObject(r, ref pos);
                o.PlayFromHere(val_trackIC);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.PlayFromHere_2:
            {
                long val_itemId = (long)RemotingUtils.ReadLong(r, ref pos);
                o.PlayFromHere(val_itemId);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.RemoveItems_0:
            {
                RemotingUtils.ReadInteger(r, ref pos);
                IEnumerable<Zalsabex.Broker.Api.TransportItem> val_items;
                int count_13 = RemotingUtils.ReadInteger(r, ref pos);
                List<Zalsabex.Broker.Api.TransportItem> list_13 = new List<Zalsabex.Broker.Api.TransportItem>(count_13);
                for (int i_13 = 0; i_13 < count_13; ++i_13) {
                    Zalsabex.Broker.Api.TransportItem swim_10 = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                    if (swim_10 != null) list_13.Add(swim_10);
                }
                val_items = list_13;
                o.RemoveItems(val_items);
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.MoveItems_0:
            {
                RemotingUtils.ReadInteger(r, ref pos);
                IEnumerable<Zalsabex.Broker.Api.TransportItem> val_items;
                int count_16 = RemotingUtils.ReadInteger(r, ref pos);
                List<Zalsabex.Broker.Api.TransportItem> list_16 = new List<Zalsabex.Broker.Api.TransportItem>(count_16);
                for (int i_16 = 0; i_16 < count_16; ++i_16) {
                    Zalsabex.Broker.Api.TransportItem swim_13 = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                    if (swim_13 != null) list_16.Add(swim_13);
                }
                val_items = list_16;
                Zalsabex.Broker.Api.InsertionPoint val_ip;
                val_ip = (Zalsabex.Broker.Api.InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                Zalsabex.Broker.Api.TransportItem val_to;
                val_to = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                o.MoveItems(val_items, val_ip, val_to, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.ItemsQuery_0:
            {
                o.ItemsQuery(delegate(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>> result) { if (result.IsSuccess) { using (MemoryStream buffer = new MemoryStream()) { _cx.PutObject((object)result.Value, buffer, false); cb_result(new Base.Result<byte[]>(buffer.ToArray())); } } else { cb_result(new Base.Result<byte[]>(result)); } });
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.GetItems_0:
            {
                o.GetItems(delegate(Base.Result<IList<Zalsabex.Broker.Api.TransportItem>> result) { if (result.IsSuccess) { using (MemoryStream buffer = new MemoryStream()) { int lengthOffsetp_14 = RemotingUtils.BeginLengthPrefix(buffer); RemotingUtils.WriteInteger(result.Value.Count, buffer); foreach (var item_17 in result.Value) { _cx.PutObject((object)item_17, buffer, false); }; RemotingUtils.EndLengthPrefix(buffer, lengthOffsetp_14); cb_result(new Base.Result<byte[]>(buffer.ToArray())); } } else { cb_result(new Base.Result<byte[]>(result)); } });
                break;
            }
        case Zalsabex_Broker_Api_Queue_Remoting.RemoveAll:
            {
                o.RemoveAll();
                break;
            }
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

enum Zalsabex_Broker_Api_Queue_Remoting {
    Play_0 = 170,
    Play_1,
    PlayFromHere_0,
    PlayFromHere_1,
    PlayFromHere_2,
    RemoveItems_0,
    MoveItems_0,
    ItemsQuery_0,
    GetItems_0,
    RemoveAll,
}

public class Zalsabex_Broker_Api_AudioInputMedia_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_AudioInputMedia_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudioInputMedia_Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudioInputMedia_Proxy proxy = (Eldelin_Broker_Api_AudioInputMedia_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AudioInputMedia o = (Zalsabex.Broker.Api.AudioInputMedia)obj;
        if (o.DisplayName != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.DisplayName, stream);
        }
        if (o.Icon != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject((object)o.Icon, stream, false);
        }
        if (o.OneLine1 != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(o.OneLine1, stream);
        }
        if (o.TwoLine1 != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(o.TwoLine1, stream);
        }
        if (o.TwoLine2 != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.TwoLine2, stream);
        }
        if (o.ThreeLine1 != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(o.ThreeLine1, stream);
        }
        if (o.ThreeLine2 != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(o.ThreeLine2, stream);
        }
        if (o.ThreeLine3 != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.ThreeLine3, stream);
        }
        if (o.Image != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject((object)o.Image, stream, false);
        }
        if (o.LengthSeconds.HasValue) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteOptionalInteger(o.LengthSeconds, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AudioInputMedia o = (Zalsabex.Broker.Api.AudioInputMedia)obj;
        switch ((Zalsabex_Broker_Api_AudioInputMedia_Remoting)methodid) {
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

enum Zalsabex_Broker_Api_AudioInputMedia_Remoting {
}

public class Zalsabex_Broker_Api_ChannelMedia_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ChannelMedia_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ChannelMedia_Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ChannelMedia_Proxy proxy = (Eldelin_Broker_Api_ChannelMedia_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ChannelMedia o = (Zalsabex.Broker.Api.ChannelMedia)obj;
        if (o.Channel != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject((object)o.Channel, stream, false);
        }
        if (o.NowPlaying != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject((object)o.NowPlaying, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ChannelMedia o = (Zalsabex.Broker.Api.ChannelMedia)obj;
        switch ((Zalsabex_Broker_Api_ChannelMedia_Remoting)methodid) {
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

enum Zalsabex_Broker_Api_ChannelMedia_Remoting {
}
