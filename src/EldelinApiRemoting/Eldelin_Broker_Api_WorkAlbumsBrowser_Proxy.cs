/*
 * Mirrors the remote work-albums browser for the client by keeping a cached filter info object and
 * album item list, keyed by a remoting context and object id. Populate decodes both values from a
 * property stream. On refreshes it first clears the cache and afterwards fires Changed for the
 * registered handlers. Load asks the remote object for a range of items and returns the reply
 * through the caller's context, and Discard sends a call with no arguments.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy : SharedObject<Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy, RemotingThread>, IReferenceTypeProxy, WorkAlbumsBrowser, Browser<WorkAlbumsBrowser, AlbumBrowserItem>
{
    /// <summary>
    /// Decodes nested objects during Populate and carries outgoing method calls for the object
    /// named by _oid.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Both cached values stay null until Populate fills them, and Reset nulls them again before
    /// every refresh.
    /// </summary>
    private AlbumBrowserFilterInfo _backing__Eldelin_Broker_Api_WorkAlbumsBrowser_filterinfo;
    private DataList<AlbumBrowserItem> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___items;

    /// <summary>
    /// A single static Event instance is shared by all proxies of this class and used by
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Event<Action<WorkAlbumsBrowser>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent = new Event<Action<WorkAlbumsBrowser>>();

    internal Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy Copy()
    {
        // A shallow copy: the clone refers to the same context, object id, filter info and item
        // list.
        return (Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy)MemberwiseClone();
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
        _backing__Eldelin_Broker_Api_WorkAlbumsBrowser_filterinfo = null;
        _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___items = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // A refresh runs WriteBarrier(false) and then Reset before decoding, so values missing
        // from the update end up null.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int propertyId;
        // Reads flex-int property ids until a zero terminator; an update with no properties
        // consists of just that zero.
        while ((propertyId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props maps wire ids to local ids; LocalId 1 selects filter info, 2 selects the item
            // list, and anything else is skipped so pos stays aligned.
            PropertyMapping p = props[propertyId];
            switch (p.LocalId)
            {
                case 1:
                    // Both cases take whole objects from the context's decoder and cast them to
                    // the declared field type.
                    _backing__Eldelin_Broker_Api_WorkAlbumsBrowser_filterinfo = (AlbumBrowserFilterInfo)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___items = (DataList<AlbumBrowserItem>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Handlers run only after a refresh, never after the initial fill, and each receives
            // this proxy with the new values already stored.
            FireEvent<Action<WorkAlbumsBrowser>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, handler => handler(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // Any incoming event id throws MissingEventException, since this type handles none.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<WorkAlbumsBrowser> Browser<WorkAlbumsBrowser, AlbumBrowserItem>.Changed
    {
        add { AddHandler<Action<WorkAlbumsBrowser>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
        remove { RemoveHandler<Action<WorkAlbumsBrowser>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
    }

    void Browser<WorkAlbumsBrowser, AlbumBrowserItem>.Load(int offset, int count, ResultCallback cb_result)
    {
        // Post runs the request; the result is routed back through the captured clientcx instead
        // of being delivered where the reply arrived.
        Post(clientcx =>
        {
            using (MemoryStream args = new MemoryStream())
            {
                // The buffer holds offset followed by count and is sent as method number 1141.
                RemotingUtils.WriteInteger(offset, args);
                RemotingUtils.WriteInteger(count, args);
                _cx.CallMethod(_oid, 1141, args.ToArray(), new ResultCallback<byte[]>(result =>
                {
                    // A null cb_result means the reply is ignored; otherwise it is wrapped in a
                    // Result and posted to clientcx.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                }));
            }
        });
    }

    void Browser<WorkAlbumsBrowser, AlbumBrowserItem>.Discard()
    {
        Post(clientcx =>
        {
            using (MemoryStream args = new MemoryStream())
            {
                // Method 1142 is sent with empty arguments and no callback, so completion is not
                // reported.
                _cx.CallMethod(_oid, 1142, args.ToArray());
            }
        });
    }

    AlbumBrowserFilterInfo WorkAlbumsBrowser.FilterInfo
    {
        get { return Read<AlbumBrowserFilterInfo>(self => self._backing__Eldelin_Broker_Api_WorkAlbumsBrowser_filterinfo); }
    }

    DataList<AlbumBrowserItem> Browser<WorkAlbumsBrowser, AlbumBrowserItem>.Items
    {
        get { return Read<DataList<AlbumBrowserItem>>(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkAlbumsBrowser__Eldelin_Broker_Api_AlbumBrowserItem___items); }
    }
}
