/*
 * Converts LocalizedText to and from the broker remoting stream. Properties are written as
 * id/value pairs: Languages as a length-prefixed block of strings, Text and SortKey as strings,
 * and IsNative as a boolean. The sequence ends with a 0 id. Populate reads them back into a new
 * object from Create, ignoring ids it has no case for. Omitted properties are not sent, so a
 * reader keeps the defaults of the freshly created object for them.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LocalizedText_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LocalizedText_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LocalizedText();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        LocalizedText target = (LocalizedText)obj;

        int localid;
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                {
                    // The first integer is the length slot written by BeginLengthPrefix and is not
                    // needed here; the second is the string count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int size = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is limited by the bytes still unread and never goes below 0. For
                    // example, a count of 5 with 200 bytes left reserves 5 slots, and a count of
                    // 300 with 200 bytes left reserves 200.
                    target.Languages = new System.Collections.Generic.List<string>(Math.Max(0, Math.Min(size, r.Length - pos)));
                    for (int i = 0; i < size; i++)
                    {
                        string entry;
                        entry = RemotingUtils.ReadString(r, ref pos);
                        target.Languages.Add(entry);
                    }
                    break;
                }
                case 2: 
                    target.Text = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: 
                    target.SortKey = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: 
                    // Present on the wire only when true, because Serialize omits a false value;
                    // an absent id 4 therefore leaves IsNative at the new object's default.
                    target.IsNative = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        LocalizedText target = (LocalizedText)obj;

        if (target.Languages != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(target.Languages.Count, stream);
            // Strings are written in list order inside the prefixed block, matching the append
            // order in Populate.
            foreach (var v in target.Languages)
            {
                RemotingUtils.WriteString(v, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (target.Text != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(target.Text, stream);
        }
        if (target.SortKey != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(target.SortKey, stream);
        }
        // The test is on the value itself, so false is never transmitted and a reader cannot tell
        // an explicit false from an absent one.
        if (target.IsNative)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(target.IsNative, stream);
        }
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
                // No remote methods are handled; every id gets NotSupported through the callback.
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
