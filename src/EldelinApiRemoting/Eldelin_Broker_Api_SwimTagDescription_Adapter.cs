/*
 * Converts SwimTagDescription, a name and a Sooid tag id, to and from the remoting layer's tagged
 * binary form. The form is key-value pairs ending in a 0 key, and Populate dispatches each pair on
 * the mapping's LocalId.
 */
using System.Linq;
using System.IO;
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_SwimTagDescription_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SwimTagDescription_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new SwimTagDescription ();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        SwimTagDescription h = (SwimTagDescription)obj;
        {int k; 
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
        var p = props[k];
        switch (p.LocalId)
        {
            case  1:
                h.Name = RemotingUtils.ReadString(r, ref pos);
                break;
            case  2:
                // Sooid values use their own read and write helpers rather than the integer ones.
                h.TagId = RemotingUtils.ReadSooid(r, ref pos);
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
        SwimTagDescription h = (SwimTagDescription)obj;
        if (h.Name != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Name, stream);
        }
        // The id is left out when it equals default(Sooid), so a default id and a missing one read
        // back alike.
        if (h.TagId != default(Sooid))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteSooid(h.TagId, stream);
        }
        // The 0 key ends the property list.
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
        // The type carries data only, so every method call gets NotSupported.
        cb_result (Status.NotSupported);
    }
}
