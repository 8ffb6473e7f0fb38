/*
 * Converts FeaturedWork objects to and from a tagged binary form for the broker remoting layer.
 * Serialize writes each non-null property as a small numeric id followed by its value, then an id
 * of 0. Populate reads those id/value pairs back into an instance that Create supplies. The nested
 * Work object is encoded and decoded through the shared remoting context. No remote methods are
 * exposed.
 */
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FeaturedWork_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_FeaturedWork_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is ignored and every call returns a fresh, empty FeaturedWork, so all state comes
    /// from the later Populate call.
    /// </summary>
    public object Create(long oid)
    {
        return new FeaturedWork();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        FeaturedWork target = (FeaturedWork)obj;

        int localid;
        // Loops until the 0 id that Serialize always writes last; an id whose mapping has no case
        // here is passed to Skip so the read position lands on the next id.
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    target.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        FeaturedWork target = (FeaturedWork)obj;

        if (target.Work != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.Work, stream, false);
        }
        // The 0 id is written even when Work is null, so an empty object encodes as just the
        // terminator and Populate leaves Work unset.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    { }

    public void Unbind(object obj)
    { }

    public void Call(object obj, 
                     int methodid, 
                     byte[] args, 
                     ref int pos, 
                     Base.ResultCallback<byte[]> cb_result)
    {
        switch ((methodid))
        { 
            default: 
                // Every method id, including any that might be added later on the other side, is
                // answered with NotSupported through the callback.
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
