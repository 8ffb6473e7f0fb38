/*
 * Bridges Radio objects to the remoting layer. Create and Populate build and fill proxies for
 * remote Radio objects, and Serialize writes CountryCode and Channels as tagged fields closed by a
 * 0 tag. Call turns an incoming method id and an argument buffer into a call on a local Radio.
 * Each Call case reads its arguments from r in a fixed order, advancing pos, then passes a
 * callback that encodes the outcome for cb_result: an empty array for calls that return no value,
 * the serialized value for calls that return one, and the failure itself otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class Zalsabex_Broker_Api_Radio_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_Radio_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Radio_Proxy(_cx, oid);
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var impl = (Eldelin_Broker_Api_Radio_Proxy)obj;
        impl.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var impl = (Zalsabex.Broker.Api.Radio)obj;
        // CountryCode is written as tag 1 with a plain string, and Channels as tag 2 through the
        // context's object writer. Either one is left out when it is null.
        if (impl.CountryCode != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(impl.CountryCode,stream);
        }
        if (impl.Channels != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
        _cx.PutObject(impl.Channels, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
    }
    
    /// <summary>
    /// Gives the starting capacity for a list whose element count came from the buffer. The count
    /// is clamped to the bytes still unread after pos, and to zero at the low end. For count 1000,
    /// r.Length 20 and pos 12 it returns 8; for a negative count or a null buffer it returns 0. The
    /// list still grows past this capacity if more elements are decoded.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos)
    {
        int remaining = r == null ? 0 : Math.Max(0, r.Length - pos);
        return Math.Max(0, Math.Min(count, remaining));
    }
    
    public void Bind(object obj)
    {}
    
    public void Unbind(object obj)
    {}
    
    /// <summary>
    /// Arguments must be read in the order the caller wrote them, because each read moves pos past
    /// what it consumed and the next read starts there. An id with no case throws
    /// MissingMethodException before anything is read.
    /// </summary>
    public void Call(object obj,int methodid,byte[] r,ref int pos,Base.ResultCallback<byte[]> cb_result)
    {
        var impl = (Zalsabex.Broker.Api.Radio)obj;
        switch(methodid){
            case 206: {
                var actual = (Zalsabex.Broker.Api.ChannelData)_cx.GetObject(r, ref pos);
                // CreateOrEdit returns no value. Success is reported as the shared empty byte
                // array, and failure is rewrapped as a byte result carrying the same error.
                impl.CreateOrEdit(actual,(Base.Result result)=>{
                    if ( result.IsSuccess ) cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 207: {
                var actual = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                impl.GetChannelData(actual,(Base.Result<Zalsabex.Broker.Api.ChannelData> result)=>{
                    if ( result.IsSuccess ) {
                        // The returned ChannelData is written into a fresh MemoryStream, and the
                        // stream's bytes become the reply. The using block disposes the stream
                        // after cb_result returns.
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 208: {
                // AddChannelByUrl takes its only argument as a string read from the buffer. It
                // replies with the ChannelData it yields, encoded the same way as the
                // GetChannelData result.
                var actual = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
                impl.AddChannelByUrl(actual,(Base.Result<Zalsabex.Broker.Api.ChannelData> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 209: {
                // ChannelQuery needs the id read first and the criteria object second, matching
                // its parameter order.
                var actual0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                var actual1 = (Zalsabex.Broker.Api.ChannelQueryCriteria)_cx.GetObject(r, ref pos);
                impl.ChannelQuery(actual0,actual1,(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Channel>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 210: {
                var actual = (Zalsabex.Broker.Api.ChannelQueryCriteria)_cx.GetObject(r, ref pos);
                impl.SerializeChannelQuery(actual,(Base.Result<byte[]> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            // The result is already raw bytes, so it is written with
                            // WriteByteArray instead of the object writer. The reply is therefore
                            // framed as a byte array, the form case 211 takes in through
                            // ReadByteArray.
                            Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, ms);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 211: {
                // The serialized query bytes are decoded by the Radio itself, and the criteria it
                // rebuilds is sent back as an object.
                var actual = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(r,ref pos);
                impl.DeserializeChannelQuery(actual,(Base.Result<Zalsabex.Broker.Api.ChannelQueryCriteria> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 212: {
                var actual0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                var actual1 = (Zalsabex.Broker.Api.RadioBrowseCriteria)_cx.GetObject(r, ref pos);
                impl.BrowseCategories(actual0,actual1,(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 213: {
                var actual0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                var actual1 = (Zalsabex.Broker.Api.RadioBrowseCriteria)_cx.GetObject(r, ref pos);
                // BrowseChannels takes a third argument that may be absent, read with
                // ReadOptionalInteger after the id and the criteria.
                var actual2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
                impl.BrowseChannels(actual0,actual1,actual2,(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 214: {
                var actual0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                var actual1 = (Zalsabex.Broker.Api.RadioBrowseCriteria)_cx.GetObject(r, ref pos);
                // Languages come back as a list of strings, sent through the object writer like
                // the other list results.
                impl.BrowseLanguages(actual0,actual1,(Base.Result<Zalsabex.Broker.Api.DataList<string>> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 215: {
                var actual = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                // GetCategory and GetChannel follow the same pattern: one id argument in, one
                // serialized object in the reply.
                impl.GetCategory(actual,(Base.Result<Zalsabex.Broker.Api.RadioCategory> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 216: {
                var actual = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r,ref pos);
                impl.GetChannel(actual,(Base.Result<Zalsabex.Broker.Api.Channel> result)=>{
                    if ( result.IsSuccess ) {
                        using ( var ms = new MemoryStream() ) {
                            _cx.PutObject(result.Value, ms, false);
                            cb_result(new Base.Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 217: {
                // Both the channel and the stream are decoded as objects, channel first.
                // MakeStreamDefault reports only success or failure.
                var actual0 = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                var actual1 = (Zalsabex.Broker.Api.ChannelStream)_cx.GetObject(r, ref pos);
                impl.MakeStreamDefault(actual0,actual1,(Base.Result result)=>{
                    if ( result.IsSuccess ) cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 218: {
                // The element count is read first, and that many objects follow. Null entries are
                // dropped, so a count of 3 with one null element passes a list of 2 channels to
                // AddToLibrary.
                int lim=Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
                var actual0 = new List<Zalsabex.Broker.Api.Channel>(ListCapacity(lim, r, pos));
                for ( int ii=0;ii<lim;++ii ){
                    var it = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                    if ( it != null ) actual0.Add(it);
                }
                impl.AddToLibrary(actual0,(Base.Result result)=>{
                    if ( result.IsSuccess ) cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            case 219: {
                // Uses the same list decoding as case 218, this time for RemoveFromLibrary.
                int lim=Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
                var actual0 = new List<Zalsabex.Broker.Api.Channel>(ListCapacity(lim, r, pos));
                for ( int ii=0;ii<lim;++ii ){
                    var it = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                    if ( it != null ) actual0.Add(it);
                }
                impl.RemoveFromLibrary(actual0,(Base.Result result)=>{
                    if ( result.IsSuccess ) cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                    else cb_result(new Base.Result<byte[]>(result)); }
                );
                break;
            }
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
