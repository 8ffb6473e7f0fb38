using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Base;

#pragma warning disable 649, 1591, 0168

public class Eldelin_Broker_Api_Radio_Proxy : SharedObject<Eldelin_Broker_Api_Radio_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Radio
{
    /// <summary>
    /// Remoting context used for every encode, decode and remote call in this class; assigned once
    /// in the constructor and never replaced.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object; it is the first argument of every CallMethod here and is what
    /// ObjectId reports.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Cached value of CountryCode; null until Populate reads it, and nulled again by Reset.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_Radio_countrycode;
    /// <summary>
    /// Cached value of Channels, decoded through the context's GetObject; null until Populate reads
    /// it, and nulled again by Reset.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel> _backing__Eldelin_Broker_Api_Radio_channels;

    /// <summary>
    /// Leaves both cached properties null, so the getters return null until the first Populate
    /// call.
    /// </summary>
    internal Eldelin_Broker_Api_Radio_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the same context, object id and
    /// cached references as this instance.
    /// </summary>
    protected override Eldelin_Broker_Api_Radio_Proxy Copy()
    {
        var ret = (Eldelin_Broker_Api_Radio_Proxy)MemberwiseClone();
        return ret;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Clearing both fields means that after a refresh, a property the update does not mention
    /// reads as null rather than keeping its old value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Radio_countrycode = null;
        _backing__Eldelin_Broker_Api_Radio_channels = null;
    }

    /// <summary>
    /// Reads property records from r starting at pos and leaves pos just past the terminating zero.
    /// Each record is a flex-int id that indexes props, followed by that property's value. For
    /// example, if props[3].LocalId is 1, then a record with id 3 is followed by a string that
    /// becomes CountryCode. An id at or past props.Length throws IndexOutOfRangeException.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On a refresh, WriteBarrier(false) is called and then Reset, before any field is
        // overwritten. The initial fill skips both steps.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }

        int id;
        // An id of zero ends the record list. Every other id must be followed by exactly one
        // value, or every later read lands at the wrong offset.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var prop = props[id];
            switch (prop.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_Radio_countrycode = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    // GetObject decodes the value at pos. The cast throws InvalidCastException if
                    // it decodes some other non-null type.
                    _backing__Eldelin_Broker_Api_Radio_channels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // A mapping whose LocalId is neither 1 nor 2 still has its value consumed by
                    // Skip, which keeps pos aligned for the records that follow.
                    prop.Skip(r, ref pos);
                    break;
            }
        }

        // Changed fires only for refreshes, and only after every record has been written, so
        // handlers see the complete update. Each handler receives this proxy as its argument.
        if (!initial)
        {
            FireEvent<Action<Zalsabex.Broker.Api.Radio>>(Eldelin_Broker_Api_Radio_ChangedEvent, delegate(Action<Zalsabex.Broker.Api.Radio> h) { h(this); });
        }
    }

    /// <summary>
    /// No event ids are handled here: any eid, including zero, throws MissingEventException with
    /// the id in its message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
    {
    default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    }
    
    
    /// <summary>
    /// Because the field is static, one Event object is shared by every instance of this class. The
    /// Changed accessors pass it to AddHandler and RemoveHandler together with the handler.
    /// </summary>
    private static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Radio>> Eldelin_Broker_Api_Radio_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Radio>>();
    
    event Action<Zalsabex.Broker.Api.Radio> Zalsabex.Broker.Api.Radio.Changed
    {
        add
        {
            AddHandler(Eldelin_Broker_Api_Radio_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler(Eldelin_Broker_Api_Radio_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// Writes data with PutObject and sends method 192. The reply carries no payload to decode, so
    /// the callback gets Result(result), which carries either success or the failure. A null
    /// cb_result means the reply is ignored.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.CreateOrEdit(Zalsabex.Broker.Api.ChannelData data, ResultCallback cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start CreateOrEdit
        using (var requestBytes = new MemoryStream())
        {
            _cx.PutObject(data, requestBytes, false);
            _cx.CallMethod(_oid, 192, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                // The callback is posted through clientcx rather than invoked directly inside the
                // reply delegate.
                if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); /* pass along exception */ });
            });
        }
        // invoke_end CreateOrEdit
    });
    }
    
    /// <summary>
    /// Sends method 193 with channelid as the whole request. On success the ChannelData is decoded
    /// from offset 0 of the reply bytes; on failure, result is wrapped so its exception reaches the
    /// caller.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.GetChannelData(System.Sooid channelid, ResultCallback<Zalsabex.Broker.Api.ChannelData> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start GetChannelData
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(channelid, requestBytes);
            _cx.CallMethod(_oid, 193, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    // pos starts at 0 because the reply holds only this one value. GetObject
                    // advances pos, but nothing reads the reply after this.
                    var ret = (Zalsabex.Broker.Api.ChannelData)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelData>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelData>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end GetChannelData
    });
    }
    
    /// <summary>
    /// Sends method 194 with the url string as the whole request; the reply is decoded as a
    /// ChannelData in the same way as GetChannelData.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.AddChannelByUrl(string url, ResultCallback<Zalsabex.Broker.Api.ChannelData> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start AddChannelByUrl
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteString(url, requestBytes);
            _cx.CallMethod(_oid, 194, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.ChannelData)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelData>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelData>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end AddChannelByUrl
    });
    }
    
    /// <summary>
    /// Sends method 195. The request is profileid followed directly by criteria, with no tags
    /// between them, so swapping these writes changes the request layout. On success the reply
    /// decodes as a Query of Channel.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.ChannelQuery(System.Sooid profileid, Zalsabex.Broker.Api.ChannelQueryCriteria criteria, ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Channel>> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start ChannelQuery
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(profileid, requestBytes);
            _cx.PutObject(criteria, requestBytes, false);
            _cx.CallMethod(_oid, 195, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Channel>)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Channel>>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Channel>>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end ChannelQuery
    });
    }
    
    /// <summary>
    /// Sends method 196 with criteria written by PutObject. Unlike the object-returning calls, the
    /// reply is read with ReadByteArray, and the callback receives those raw bytes.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.SerializeChannelQuery(Zalsabex.Broker.Api.ChannelQueryCriteria criteria, ResultCallback<byte[]> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start SerializeChannelQuery
        using (var requestBytes = new MemoryStream())
        {
            _cx.PutObject(criteria, requestBytes, false);
            _cx.CallMethod(_oid, 196, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (byte[])RemotingUtils.ReadByteArray(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<byte[]>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<byte[]>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end SerializeChannelQuery
    });
    }
    
    /// <summary>
    /// Reverses SerializeChannelQuery: the bytes go out with WriteByteArray under method 197, and
    /// the reply is decoded with GetObject and cast to ChannelQueryCriteria.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.DeserializeChannelQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.ChannelQueryCriteria> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start DeserializeChannelQuery
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteByteArray(bytes, requestBytes);
            _cx.CallMethod(_oid, 197, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.ChannelQueryCriteria)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelQueryCriteria>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.ChannelQueryCriteria>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end DeserializeChannelQuery
    });
    }
    
    /// <summary>
    /// Sends method 198 with profileid followed by criterid, and decodes the reply as a DataList of
    /// RadioCategory.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.BrowseCategories(System.Sooid profileid, Zalsabex.Broker.Api.RadioBrowseCriteria criterid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start BrowseCategories
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(profileid, requestBytes);
            _cx.PutObject(criterid, requestBytes, false);
            _cx.CallMethod(_oid, 198, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end BrowseCategories
    });
    }
    
    /// <summary>
    /// Sends method 199 with profileid, criteria and count, in that order. WriteOptionalInteger
    /// lets a null count be encoded, since count is nullable. The reply decodes as a DataList of
    /// Channel.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.BrowseChannels(System.Sooid profileid, Zalsabex.Broker.Api.RadioBrowseCriteria criteria, int? count, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start BrowseChannels
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(profileid, requestBytes);
            _cx.PutObject(criteria, requestBytes, false);
            RemotingUtils.WriteOptionalInteger(count, requestBytes);
            _cx.CallMethod(_oid, 199, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel>>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end BrowseChannels
    });
    }
    
    /// <summary>
    /// Sends method 200 with profileid followed by criteria; the reply decodes as a DataList of
    /// string.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.BrowseLanguages(System.Sooid profileid, Zalsabex.Broker.Api.RadioBrowseCriteria criteria, ResultCallback<Zalsabex.Broker.Api.DataList<string>> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start BrowseLanguages
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(profileid, requestBytes);
            _cx.PutObject(criteria, requestBytes, false);
            _cx.CallMethod(_oid, 200, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<string>>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.DataList<string>>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end BrowseLanguages
    });
    }
    
    /// <summary>
    /// Sends method 201 with categoryid as the whole request; the reply decodes as a RadioCategory.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.GetCategory(System.Sooid categoryid, ResultCallback<Zalsabex.Broker.Api.RadioCategory> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start GetCategory
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(categoryid, requestBytes);
            _cx.CallMethod(_oid, 201, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.RadioCategory)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.RadioCategory>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.RadioCategory>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end GetCategory
    });
    }
    
    /// <summary>
    /// Sends method 202 with channelid as the whole request; the reply decodes as a Channel.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.GetChannel(System.Sooid channelid, ResultCallback<Zalsabex.Broker.Api.Channel> cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start GetChannel
        using (var requestBytes = new MemoryStream())
        {
            RemotingUtils.WriteSooid(channelid, requestBytes);
            _cx.CallMethod(_oid, 202, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var ret = (Zalsabex.Broker.Api.Channel)_cx.GetObject(result.Value, ref pos);
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.Channel>(ret)); });
                }
                else
                {
                    if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<Zalsabex.Broker.Api.Channel>(result)); /* pass along exception */ });
                }
            });
        }
        // invoke_end GetChannel
    });
    }
    
    /// <summary>
    /// Sends method 203 with channel and stream written back to back in that order. No reply value
    /// is decoded, so the callback only learns whether the call succeeded or failed.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.MakeStreamDefault(Zalsabex.Broker.Api.Channel channel, Zalsabex.Broker.Api.ChannelStream stream, ResultCallback cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start MakeStreamDefault
        using (var requestBytes = new MemoryStream())
        {
            _cx.PutObject(channel, requestBytes, false);
            _cx.PutObject(stream, requestBytes, false);
            _cx.CallMethod(_oid, 203, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); /* pass along exception */ });
            });
        }
        // invoke_end MakeStreamDefault
    });
    }
    
    /// <summary>
    /// Sends method 204. The list is wrapped in a length prefix: BeginLengthPrefix returns a
    /// position, then the element count and each channel are written, and EndLengthPrefix receives
    /// that same position. For two channels the body is the count 2 followed by two encoded
    /// objects. A null channels list throws NullReferenceException inside the posted delegate, not
    /// at the call site.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.AddToLibrary(IList<Zalsabex.Broker.Api.Channel> channels, ResultCallback cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start AddToLibrary
        using (var requestBytes = new MemoryStream())
        {
            // The position returned here must be passed unchanged to EndLengthPrefix below;
            // writing anything to the stream between those two calls puts it inside the prefixed
            // section.
            int requestBytesPos = RemotingUtils.BeginLengthPrefix(requestBytes);
            RemotingUtils.WriteInteger(channels.Count, requestBytes);
            foreach (Zalsabex.Broker.Api.Channel v1 in channels)
            {
                _cx.PutObject(v1, requestBytes, false);
            }
            RemotingUtils.EndLengthPrefix(requestBytes, requestBytesPos);
            _cx.CallMethod(_oid, 204, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); /* pass along exception */ });
            });
        }
        // invoke_end AddToLibrary
    });
    }
    
    /// <summary>
    /// Uses the same length-prefixed count-then-objects layout as AddToLibrary, sent as method 205,
    /// and returns only success or failure.
    /// </summary>
    void Zalsabex.Broker.Api.Radio.RemoveFromLibrary(IList<Zalsabex.Broker.Api.Channel> channels, ResultCallback cb_result)
    {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
    {
        // invoke_start RemoveFromLibrary
        using (var requestBytes = new MemoryStream())
        {
            int requestBytesPos = RemotingUtils.BeginLengthPrefix(requestBytes);
            RemotingUtils.WriteInteger(channels.Count, requestBytes);
            foreach (Zalsabex.Broker.Api.Channel v1 in channels)
            {
                _cx.PutObject(v1, requestBytes, false);
            }
            RemotingUtils.EndLengthPrefix(requestBytes, requestBytesPos);
            _cx.CallMethod(_oid, 205, requestBytes.ToArray(), delegate(Result<byte[]> result)
            {
                if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); /* pass along exception */ });
            });
        }
        // invoke_end RemoveFromLibrary
    });
    }
    
    /// <summary>
    /// Makes no remote call: it returns the cached field through Read. The value is null before the
    /// first Populate and after any refresh that omits it.
    /// </summary>
    string Zalsabex.Broker.Api.Radio.CountryCode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_Radio_countrycode);
        }
    }
    
    /// <summary>
    /// Also reads only the cached field through Read. The DataList was decoded during Populate, and
    /// it reads as null until a Populate supplies it.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Channel> Zalsabex.Broker.Api.Radio.Channels
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_Radio_channels);
        }
    }
}

#pragma warning restore 649, 1591, 0168
