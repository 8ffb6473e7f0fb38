/*
 * Bridges a broker Dropbox object and the remoting layer, which dispatches through it by type.
 * Create wraps a remote object id in a proxy sharing the context, and Populate hands incoming
 * property bytes to that proxy. Serialize writes the local object's properties to a stream. Call
 * turns a numeric method id plus encoded arguments into a call on the local object and, for calls
 * that produce a result, sends the outcome back as bytes.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Dropbox_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Dropbox_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        return new Eldelin_Broker_Api_Dropbox_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref Int32 pos)
    {
        var typedObj = (Eldelin_Broker_Api_Dropbox_Proxy)obj;
        typedObj.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var typedObj = (Zalsabex.Broker.Api.Dropbox)obj;
        // Each property is written as a numeric tag followed by its value, and only when it
        // differs from its default (zero status, null string), so an object with all defaults
        // serializes as just the terminator.
        if ((Int32)typedObj.LoginStatus != (Int32)0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((Int32)typedObj.LoginStatus, stream);
        }
        if (typedObj.Username != (System.String)null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(typedObj.Username, stream);
        }
        if (typedObj.Authentication != (System.String)null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(typedObj.Authentication, stream);
        }
        // Tag 0 closes the property list and is written even when no property was.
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
        var typedObj = (Zalsabex.Broker.Api.Dropbox)obj;
        // Arguments are read from r starting at pos in parameter order, and replies go through
        // cb_result as encoded bytes.
        switch (methodid) {
            case 1029: {
                typedObj.GetAuthenticationUrl((Result<String> result) => {
                    // On success the returned string is encoded into a fresh buffer and sent; on
                    // failure the error result is forwarded with no payload.
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            RemotingUtils.WriteString(result.Value, stream);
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
            case 1030: {
                var param1 = (System.String)RemotingUtils.ReadString(r, ref pos);
                typedObj.Authenticate(param1, (Result result) => {
                    if (result.IsSuccess) {
                        // Authenticate returns no value, so success is reported as an empty byte
                        // array.
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
                }
                );
                break;
            }
            // Ids 1031 and 1032 take no arguments and call their member directly.
            case 1031: {
                typedObj.ClearAuthentication();
                break;
            }
            case 1032: {
                typedObj.RetryAuthentication();
                break;
            }
            // Any other id, for example 1033, throws MissingMethodException rather than answering
            // through cb_result.
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
            }
        }
    }
}
