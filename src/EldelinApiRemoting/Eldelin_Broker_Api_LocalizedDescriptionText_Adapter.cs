/*
 * Serializes LocalizedDescriptionText, a record of five optional strings (Source, Language, Text,
 * Author, SourceUrl), for the broker remoting stream. Serialize writes each non-null string as its
 * id, 1 to 5, followed by the string, then a terminating 0. Populate reads the pairs back into a
 * fresh object from Create. Any id it does not map is skipped. The type has no nested objects and
 * no callable methods.
 */
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LocalizedDescriptionText_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LocalizedDescriptionText_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LocalizedDescriptionText();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        LocalizedDescriptionText target = (LocalizedDescriptionText)obj;

        int localid;
        // ReadFlexInt advances pos, so each pass consumes one id and then exactly one value before
        // looking for the next id or the 0 that ends the object.
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    target.Source = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: 
                    target.Language = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: 
                    target.Text = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: 
                    target.Author = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5: 
                    target.SourceUrl = RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    // Skip uses the mapping's own knowledge of the value's encoding to step past
                    // it, keeping pos aligned even though this adapter never reads that property.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        LocalizedDescriptionText target = (LocalizedDescriptionText)obj;

        // Only null strings are left out; an empty string is still written, so on reading, null
        // and empty stay distinguishable.
        if (target.Source != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(target.Source, stream);
        }
        if (target.Language != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(target.Language, stream);
        }
        if (target.Text != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(target.Text, stream);
        }
        if (target.Author != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(target.Author, stream);
        }
        if (target.SourceUrl != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(target.SourceUrl, stream);
        }
        // Written unconditionally, so an object with all five strings null serializes to just this
        // terminator.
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
                // No method ids are handled; every call gets NotSupported through the callback.
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
