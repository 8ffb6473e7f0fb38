/*
 * Lets a TuneIn object take part in the remoting broker. It creates proxies for remote object ids
 * and hands received property data to those proxies. It writes a TuneIn's set properties as tagged
 * fields, and it runs incoming method calls chosen by numeric id. Call reads each argument from
 * the request buffer at the shared position and then invokes the matching TuneIn method. That
 * method's callback turns its result into the reply bytes passed to cb_result, and a failed result
 * is passed on instead of bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Sooid = System.Sooid;
using System.IO;
using Base;

public class Eldelin_Broker_Api_TuneIn_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context that builds proxies and reads or writes objects as references inside request and
    /// reply buffers.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TuneIn_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Each call builds a new proxy for the given object id, with no lookup of an existing one
    /// here.
    /// </summary>
    public Object Create(long oid) { return new Eldelin_Broker_Api_TuneIn_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        // The object must be a proxy made by Create, or the cast throws InvalidCastException.
        var proxy = (Eldelin_Broker_Api_TuneIn_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream) {
        var sobj = (TuneIn)obj;
        // Each property goes out as a tag number from 1 to 4 and then its value. Null strings and
        // a zero LoginStatus are left out, so the reader must treat a missing tag as the default.
        // For example, a TuneIn with only Username set writes tag 3, the string, then the end tag
        // 0.
        if (sobj.HomeUrl != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(sobj.HomeUrl, stream); }
        if (sobj.TrendingStationsUrl != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(sobj.TrendingStationsUrl, stream); }
        if (sobj.Username != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(sobj.Username, stream); }
        if (sobj.LoginStatus != 0) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteInteger((int)sobj.LoginStatus, stream); }
        // Tag 0 marks the end of the field list.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Binding and unbinding need no work for this type.
    /// </summary>
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var tobj = (TuneIn)obj;
        // Every case reads its arguments in the exact order the caller wrote them, because pos is
        // shared and moves forward. Reading them in another order would misread the buffer.
        switch (methodid)
        {
            case 440:
            {
                string arg1 = RemotingUtils.ReadString(r, ref pos);
                string arg2 = RemotingUtils.ReadString(r, ref pos);
                string arg3 = RemotingUtils.ReadString(r, ref pos);
                string arg4 = RemotingUtils.ReadString(r, ref pos);
                string arg5 = RemotingUtils.ReadString(r, ref pos);
                // The country arrives as an object reference resolved by the context. If the
                // reference resolves to any other type, this cast throws.
                var country = (TuneInCountry)_cx.GetObject(r, ref pos);
                // A success carries no value, so the reply is EmptyBytes. A failure is wrapped so
                // its error reaches the caller.
                tobj.CreateAccount(arg1, arg2, arg3, arg4, arg5, country, new Base.ResultCallback(result => {
                    if (result.IsSuccess) cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 441:
            {
                string arg1 = RemotingUtils.ReadString(r, ref pos);
                string arg2 = RemotingUtils.ReadString(r, ref pos);
                tobj.Browse(arg1, arg2, new Base.ResultCallback<TuneInBrowse>(result => {
                    if (result.IsSuccess) {
                        using (var ms = new MemoryStream()) {
                            // The returned object is written into a fresh stream, and that
                            // stream's bytes become the reply.
                            _cx.PutObject(result.Value, ms, false);
                            cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 442:
            {
                string arg1 = RemotingUtils.ReadString(r, ref pos);
                string arg2 = RemotingUtils.ReadString(r, ref pos);
                tobj.Search(arg1, arg2, new Base.ResultCallback<TuneInBrowse>(result => {
                    if (result.IsSuccess) {
                        using (var ms = new MemoryStream()) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 443:
            {
                string arg1 = RemotingUtils.ReadString(r, ref pos);
                Sooid id = RemotingUtils.ReadSooid(r, ref pos);
                // Unlike Browse and Search, the second argument here is a Sooid rather than a
                // string.
                tobj.Describe(arg1, id, new Base.ResultCallback<Channel>(result => {
                    if (result.IsSuccess) {
                        using (var ms = new MemoryStream()) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 444:
            {
                tobj.GetCountries(new Base.ResultCallback<IList<TuneInCountry>>(result => {
                    if (result.IsSuccess) {
                        using (var ms = new MemoryStream()) {
                            // The list reply is a length prefix, then the element count, then each
                            // element. EndLengthPrefix completes the prefix begun here. For
                            // example, two countries give the prefix, the count 2, then both
                            // items.
                            int prefix = RemotingUtils.BeginLengthPrefix(ms);
                            RemotingUtils.WriteInteger(result.Value.Count, ms);
                            foreach (var item in result.Value) _cx.PutObject(item, ms, false);
                            RemotingUtils.EndLengthPrefix(ms, prefix);
                            cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 445:
                // ClearLogin runs synchronously, and this case never invokes cb_result.
                tobj.ClearLogin();
                break;
            case 446:
            {
                string username = RemotingUtils.ReadString(r, ref pos);
                string password = RemotingUtils.ReadString(r, ref pos);
                tobj.Login(username, password, new Base.ResultCallback(result => {
                    if (result.IsSuccess) cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }
            case 447:
                tobj.RetryLogin(new Base.ResultCallback(result => {
                    if (result.IsSuccess) cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            case 448:
            {
                // A single boolean argument is passed straight through to SetDisabled.
                bool disabled = RemotingUtils.ReadBoolean(r, ref pos);
                tobj.SetDisabled(disabled, new Base.ResultCallback(result => {
                    if (result.IsSuccess) cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    else cb_result.Invoke(new Base.Result<byte[]>(result));
                }));
                break;
            }

            // An unknown id throws at once instead of reporting the error through cb_result.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
