using System;
using System.IO;
using Eldelin.Broker.Remoting;
using RemotingUtils = Eldelin.Broker.Remoting.RemotingUtils;
using IRemotingContext = Eldelin.Broker.Remoting.IRemotingContext;
using PropertyMapping = Eldelin.Broker.Remoting.PropertyMapping;

using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_LocalizedDescriptionContainer_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LocalizedDescriptionContainer_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LocalizedDescriptionContainer();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        LocalizedDescriptionContainer target = (LocalizedDescriptionContainer)obj;

        int localid;
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    target.Blobs = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.LocalizedDescriptionText>)_cx.GetObject(r, ref pos);
                    break;
                case 2: 
                {
                    RemotingUtils.ReadInteger(r, ref pos);
                    int bytelen = RemotingUtils.ReadInteger(r, ref pos);
                    target.Images = new System.Collections.Generic.Dictionary<string, Eldelin.Broker.Api.Image>();
                    for (int i = 0; i < bytelen; i++)
                    {
                        string key;
                        Eldelin.Broker.Api.Image keyvalue;
                        key = RemotingUtils.ReadString(r, ref pos);
                        keyvalue = (Eldelin.Broker.Api.Image)_cx.GetObject(r, ref pos);
                        target.Images.Add(key, keyvalue);
                    }
                    break;
                }
                case 3: 
                    target.SelectedBlob = (Eldelin.Broker.Api.LocalizedDescriptionText)_cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        LocalizedDescriptionContainer target = (LocalizedDescriptionContainer)obj;

        if (target.Blobs != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.Blobs, stream, false);
        }
        if (target.Images != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(target.Images.Count, stream);
            foreach (var kv in target.Images)
            {
                RemotingUtils.WriteString(kv.Key, stream);
                _cx.PutObject(kv.Value, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (target.SelectedBlob != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(target.SelectedBlob, stream, false);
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
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
