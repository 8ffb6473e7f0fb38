using System;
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
using Profile = Zalsabex.Broker.Api.Profile;

public class Eldelin_Broker_Api_ImageShare_Proxy : SharedObject<Eldelin_Broker_Api_ImageShare_Proxy, RemotingThread>, IReferenceTypeProxy, ImageShare
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Static, so one Event object is shared by every proxy instance, and handlers added through
    /// Changed on any instance are passed to AddHandler together with it.
    /// </summary>
    private static Event<Action<ImageShare>> Eldelin_Broker_Api_ImageShare_ChangedEvent =
        new Event<Action<ImageShare>>();

    /// <summary>
    /// Cached copy of the remote image property, set by Populate and returned to its default by
    /// Reset.
    /// </summary>
    private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_ImageShare_image;
    internal Eldelin_Broker_Api_ImageShare_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ImageShare_Proxy Copy()
    {
        // MemberwiseClone makes a shallow copy, so the clone keeps the same context and object id.
        var copy = (Eldelin_Broker_Api_ImageShare_Proxy)MemberwiseClone();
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
        _backing__Eldelin_Broker_Api_ImageShare_image = default(Zalsabex.Broker.Api.Image);
    }

    /// <summary>
    /// Reads a property block from r starting at pos. Each entry is a nonzero flex-int index into
    /// props followed by that property's value, and a zero index ends the block, leaving pos just
    /// past it. For example, ids 4 then 0 look up props[4]. If its LocalId is 0, the image is
    /// decoded; otherwise Skip moves pos past the value.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // For an update rather than the first fill, Reset clears the image before reading, so a
        // block that leaves out the image does not keep the old value.
        if (!initial)
        {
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
                    _backing__Eldelin_Broker_Api_ImageShare_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                    break;
                // Unmapped properties must still be skipped, or pos would stop inside their value
                // and the next id would be misread.
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only on updates and only after the whole block is read, so handlers
        // see the new image. The initial fill raises nothing.
        if (!initial)
        {
            FireEvent<Action<ImageShare>>(
                Eldelin_Broker_Api_ImageShare_ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No case is listed, so every event id ends in MissingEventException.
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event Action<ImageShare> ImageShare.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_ImageShare_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_ImageShare_ChangedEvent, value); }
    }

    void ImageShare.GenerateTrackImage(GenerateTrackImageParameters p, ResultCallback cb_result)
    {
        // The parameters are serialized and sent inside Post. The reply handler wraps the raw
        // result in a Result and posts the callback onto clientcx; a null callback means the reply
        // is dropped.
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(p, __mem__, false);
                _cx.CallMethod(_oid, 1125, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.GenerateAlbumImage(GenerateAlbumImageParameters p, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(p, __mem__, false);
                _cx.CallMethod(_oid, 1126, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.GenerateArtistImage(GenerateArtistImageParameters p, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(p, __mem__, false);
                _cx.CallMethod(_oid, 1127, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.SendToFacebook(Profile profile, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(profile, __mem__, false);
                _cx.CallMethod(_oid, 1128, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.SendToTwitter(Profile profile, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(profile, __mem__, false);
                _cx.CallMethod(_oid, 1129, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.SendToImgur(Profile profile, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(profile, __mem__, false);
                _cx.CallMethod(_oid, 1130, __mem__.ToArray(),
                    result =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                    });
            }
        });
    }

    void ImageShare.NotifyShared(Profile profile)
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                _cx.PutObject(profile, __mem__, false);
                // CallMethod gets no reply handler, so no result of this call reaches the caller.
                _cx.CallMethod(_oid, 1131, __mem__.ToArray(),
                    null);
            }
        });
    }

    void ImageShare.Destroy()
    {
        Post(clientcx =>
        {
            using (var __mem__ = new MemoryStream())
            {
                // Nothing is written to the stream, so the call carries an empty payload and, as
                // with NotifyShared, no reply is handled.
                _cx.CallMethod(_oid, 1132, __mem__.ToArray(),
                    null);
            }
        });
    }

    Zalsabex.Broker.Api.Image ImageShare.Image
    {
        // Read takes a selector on the instance, and the value is whatever Populate last stored or
        // Reset cleared.
        get { return Read(self => self._backing__Eldelin_Broker_Api_ImageShare_image); }
    }
}
