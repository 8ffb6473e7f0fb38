using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_Sharing_Proxy : SharedObject<Eldelin_Broker_Api_Sharing_Proxy, RemotingThread>, IReferenceTypeProxy, Sharing
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Cached flag filled by Populate and read by SupportsLinkSharing. Reset sets it back to false.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_Sharing_supportslinksharing;
    internal Eldelin_Broker_Api_Sharing_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_Sharing_Proxy Copy()
    {
        // A shallow copy, so the clone keeps the same context and object id.
        var copy = (Eldelin_Broker_Api_Sharing_Proxy)MemberwiseClone();
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Sharing_supportslinksharing = false;
    }

    /// <summary>
    /// Uses the same block format as the image-share proxy: nonzero flex-int ids index props until
    /// a zero id ends the loop. Unlike that proxy, no change event is raised after an update,
    /// because this type declares none.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // On an update the flag is reset to false first, so a block that leaves it out yields
            // false rather than the previous value.
            WriteBarrier(false);
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var prop = props[id];
            int propLocalId = prop.LocalId;
            switch (propLocalId)
            {
                case 0:
                    _backing__Eldelin_Broker_Api_Sharing_supportslinksharing = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Values of unmapped properties are skipped so that pos lands on the next id.
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No case is listed, so every event id throws MissingEventException.
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    void Sharing.GetShareLink(Sooid profileid, Zalsabex.Broker.Api.AlbumBase album, ResultCallback<string> cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                // The stream layout is fixed, with the Sooid first and then the album object, and
                // nothing marks where one ends.
                RemotingUtils.WriteSooid(profileid, __mem__);
                _cx.PutObject(album, __mem__, false);
                _cx.CallMethod(_oid, 1120, __mem__.ToArray(),
                    result =>
                    {
                        // On success the reply bytes hold one encoded string, read from offset 0,
                        // and a Result<string> carrying that link is posted. On failure the
                        // original result is handed to the Result<string> constructor instead of
                        // being decoded.
                        if (result.IsSuccess)
                        {
                            var r = 0;
                            byte[] v = result.Value;
                            var ret = RemotingUtils.ReadString(v, ref r);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(result)));
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Differs from the album overload only in the object written after the Sooid and in the id
    /// sent to CallMethod.
    /// </summary>
    void Sharing.GetShareLink(Sooid profileid, Zalsabex.Broker.Api.TrackBase track, ResultCallback<string> cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                RemotingUtils.WriteSooid(profileid, __mem__);
                _cx.PutObject(track, __mem__, false);
                _cx.CallMethod(_oid, 1121, __mem__.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var r = 0;
                            byte[] v = result.Value;
                            var ret = RemotingUtils.ReadString(v, ref r);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(result)));
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Same pattern again, with a performer object as the second argument.
    /// </summary>
    void Sharing.GetShareLink(Sooid profileid, Zalsabex.Broker.Api.PerformerBase performer, ResultCallback<string> cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                RemotingUtils.WriteSooid(profileid, __mem__);
                _cx.PutObject(performer, __mem__, false);
                _cx.CallMethod(_oid, 1122, __mem__.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var r = 0;
                            byte[] v = result.Value;
                            var ret = RemotingUtils.ReadString(v, ref r);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(result)));
                        }
                    });
            }
        });
    }

    void Sharing.TranslateShareLink(Sooid profileid, string path, string query, ResultCallback<TranslateShareLinkResponse> cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                // The payload is three fields in fixed order: the Sooid, then path, then query,
                // each written through RemotingUtils.
                RemotingUtils.WriteSooid(profileid, __mem__);
                RemotingUtils.WriteString(path, __mem__);
                RemotingUtils.WriteString(query, __mem__);
                _cx.CallMethod(_oid, 1123, __mem__.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var r = 0;
                            byte[] v = result.Value;
                            // The reply is decoded with GetObject and then cast, so a reply of any
                            // other type throws InvalidCastException inside the handler before any
                            // callback is posted.
                            var ret = (TranslateShareLinkResponse)_cx.GetObject(v, ref r);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<TranslateShareLinkResponse>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<TranslateShareLinkResponse>(result)));
                        }
                    });
            }
        });
    }

    void Sharing.NewImageShare(ImageShareParameters p, ResultCallback<ImageShare> cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                // Only the parameters object is sent here; no Sooid comes before it.
                _cx.PutObject(p, __mem__, false);
                _cx.CallMethod(_oid, 1124, __mem__.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            var r = 0;
                            byte[] v = result.Value;
                            // The new share is decoded from the reply and cast to ImageShare
                            // before it is passed to the callback.
                            var ret = (ImageShare)_cx.GetObject(v, ref r);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<ImageShare>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<ImageShare>(result)));
                        }
                    });
            }
        });
    }

    bool Sharing.SupportsLinkSharing
    {
        // Returns the flag through Read, and it stays false until a Populate block sets it.
        get { return Read(self => self._backing__Eldelin_Broker_Api_Sharing_supportslinksharing); }
    }
}
