/*
 * Connects a broker Songkick object to the remoting layer. Create wraps a remote id in a proxy and
 * Populate passes property bytes to it. Serialize writes only the list terminator. Call handles
 * one method id, fetching artist events and returning them as an encoded object.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Songkick_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Songkick_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        return new Eldelin_Broker_Api_Songkick_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref Int32 pos)
    {
        var typedObj = (Eldelin_Broker_Api_Songkick_Proxy)obj;
        typedObj.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var typedObj = (Zalsabex.Broker.Api.Songkick)obj;
        // Songkick contributes no properties, so its encoding is the lone terminator tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
        return;
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var typedObj = (Zalsabex.Broker.Api.Songkick)obj;
        switch (methodid) {
            case 1028: {
                // The artist uid is decoded as a 64-bit value, moving pos past it.
                var param_uid = (System.Int64)RemotingUtils.ReadLong(r, ref pos);
                typedObj.GetArtistEvents(param_uid, (Result<Zalsabex.Broker.Api.SongkickArtistEvents> result) => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            // The events object is encoded through the shared context rather than
                            // written field by field here.
                            _cx.PutObject(result.Value, stream, false);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>((Result)result));
                    }
                }
                );
                break;
            }
            // Any id other than 1028 throws MissingMethodException.
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
            }
        }
    }
}
