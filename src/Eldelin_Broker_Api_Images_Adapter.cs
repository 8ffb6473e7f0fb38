/*
 * Converts Eldelin.Broker.Api.Images objects for remoting and exposes its AddImage method to
 * remote callers. Serialize writes the two path strings as tagged values ended by tag 0. Create
 * and Populate hand object ids and property bytes to the matching proxy. Call reads the arguments
 * for a method id from r at pos, runs the method, and sends the serialized outcome back through
 * cb_result.
 */
using System;
using Eldelin.Broker.Remoting;
using Base;
using System.IO;

/// <summary>
/// Remoting adapter for Eldelin.Broker.Api.Images
/// </summary>
public class Eldelin_Broker_Api_Images_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Images_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Images_Proxy(_cx, oid);
    }

    public void Populate(
        PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var inst = (Eldelin_Broker_Api_Images_Proxy) obj;
        inst.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var inst = (Eldelin.Broker.Api.Images) obj;
        if (inst.BaseLocalPath != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(inst.BaseLocalPath, stream);
        }
        if (inst.BaseLocalTempPath != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(inst.BaseLocalTempPath, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    
    public void Unbind(object obj)
    {
    }
    
    public void Call(
       object obj, int methodid,
       byte[] r, ref int pos,
       Base.ResultCallback<byte[]> cb_result)
    {
        var inst = (Eldelin.Broker.Api.Images) obj;
        switch (methodid) {
        case 50: { // AddImage
            // The single argument is read as a byte array from r, with pos passed by ref before
            // AddImage runs.
            var inarg_image = RemotingUtils.ReadByteArray(r, ref pos);
            inst.AddImage(inarg_image, new ResultCallback<Eldelin.Broker.Api.Image>(
                (result) => {
                    if (result.IsSuccess) {
                        using (var outrmstream = new MemoryStream()) {
                            // A successful Image is written through the context, the same way as
                            // any nested object, and the buffered bytes become the reply.
                            _cx.PutObject(result.Value, outrmstream, false);
                            cb_result.Invoke(new Result<byte[]>(outrmstream.ToArray()));
                        }
                    } else {
                        // On failure the result is converted to Result and rewrapped as a
                        // Result<byte[]>, so the caller receives the error instead of bytes.
                        cb_result.Invoke(new Result<byte[]>((Result) result));
                    }
                }));
            // Returning here skips the unknown-method throw; the reply reaches the caller only
            // through cb_result.
            return;
        }
    }

        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
