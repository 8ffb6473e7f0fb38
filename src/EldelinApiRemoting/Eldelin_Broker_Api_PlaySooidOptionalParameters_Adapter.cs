/*
 * Converts PlaySooidOptionalParameters to and from the remoting layer's tagged binary form.
 * Serialize writes a key and value for each true flag, a non-zero MixFromIndex and a non-null
 * FromPlaylistItem, then a 0 key. Populate reads pairs until that 0 and assigns each one by the
 * mapping's LocalId. The nested PlaylistItem is read and written through the remoting context.
 */
using System;
using System.Linq;
using System.IO;
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_PlaySooidOptionalParameters_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PlaySooidOptionalParameters_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new PlaySooidOptionalParameters ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        PlaySooidOptionalParameters h = (PlaySooidOptionalParameters)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        // The wire key selects a property mapping and its LocalId picks the field; any other
        // LocalId is skipped so pos stays lined up with the next key.
        switch (p.LocalId)
        {
            case  1:
                h.AlbumFavoritesOnly = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case  2:
                h.PerformancesIncludeAll = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case  3:
                // GetObject decodes the nested item and the result is cast to PlaylistItem; null
                // passes the cast, while an object of another type throws InvalidCastException.
                h.FromPlaylistItem = (PlaylistItem)(Object)_cx.GetObject(r, ref pos);
                break;
            case  4:
                h.MixFromIndex = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case  5:
                h.IncludeHidden = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
        }
        }

        
    }
    }
    public void Serialize(object obj, Stream stream)
    {
        PlaySooidOptionalParameters h = (PlaySooidOptionalParameters)obj;
        if (h.AlbumFavoritesOnly != false)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.AlbumFavoritesOnly, stream);
        }
        if (h.PerformancesIncludeAll != false)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.PerformancesIncludeAll, stream);
        }
        if (h.FromPlaylistItem != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.FromPlaylistItem, stream, false);
        }
        // A MixFromIndex of 0 is not written, so 0 and an absent value read back the same.
        if (h.MixFromIndex != 0)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(h.MixFromIndex, stream);
        }
        if (h.IncludeHidden != false)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.IncludeHidden, stream);
        }
        // The 0 key marks the end of the properties for Populate's loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // No remote methods exist on this type; every call gets NotSupported.
        cb_result (Status.NotSupported);
    }
}
