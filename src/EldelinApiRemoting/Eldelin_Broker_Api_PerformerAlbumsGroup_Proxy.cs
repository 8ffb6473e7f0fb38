/*
 * Gives client code a local, cached view of a remote performer-albums group, identified by a
 * remoting context and an object id. Populate fills the cached type, collaborator name and item
 * list from a property stream. On later updates it clears the old values first and then raises
 * Changed. The getters read this cache through Read. Load and Discard post numbered method calls
 * to the remote object, and Load hands its reply back to the caller's context through the callback
 * it was given.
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

public class Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy : SharedObject<Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy, RemotingThread>, IReferenceTypeProxy, PerformerAlbumsGroup, Browser<PerformerAlbumsGroup, AlbumBrowserItem>
{
    /// <summary>
    /// Used both to decode nested objects in Populate and to send method calls; together with _oid
    /// it names the remote object.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Cached property values: null until Populate supplies them, and cleared again by Reset before
    /// each later update.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_type;
    private string _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_collaboratorname;
    private DataList<AlbumBrowserItem> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___items;

    /// <summary>
    /// Static, so one Event object is shared by every proxy of this class and passed to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    private static Event<Action<PerformerAlbumsGroup>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent = new Event<Action<PerformerAlbumsGroup>>();

    internal Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy Copy()
    {
        // MemberwiseClone is shallow, so the copy shares the same context, object id and cached
        // list reference.
        return (Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy)MemberwiseClone();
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
        // Because every field is cleared, a property that the next update omits reads as null
        // rather than keeping its old value.
        _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_type = null;
        _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_collaboratorname = null;
        _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___items = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On a refresh (initial false), WriteBarrier(false) runs before any field changes and
        // Reset drops the old values; an initial fill writes into fields that are still null.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int propertyId;
        // Property ids arrive as flex ints and a zero id ends the list, so an update with no
        // properties is a lone zero.
        while ((propertyId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props and its LocalId picks the field; for example, if
            // props[5].LocalId is 2, id 5 is read as the collaborator name. Any other LocalId is
            // consumed by Skip so pos lines up with the next id.
            PropertyMapping p = props[propertyId];
            switch (p.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_type = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_PerformerAlbumsGroup_collaboratorname = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    // The list is decoded as an object by the context rather than read inline,
                    // then cast to the item list type.
                    _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___items = (DataList<AlbumBrowserItem>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Only refreshes notify handlers, each receiving this proxy; if an update carried only
            // local id 1, handlers see the collaborator name and items as null.
            FireEvent<Action<PerformerAlbumsGroup>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, handler => handler(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No event ids are handled here, so any notification throws MissingEventException naming
        // the id.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<PerformerAlbumsGroup> Browser<PerformerAlbumsGroup, AlbumBrowserItem>.Changed
    {
        add { AddHandler<Action<PerformerAlbumsGroup>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
        remove { RemoveHandler<Action<PerformerAlbumsGroup>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
    }

    void Browser<PerformerAlbumsGroup, AlbumBrowserItem>.Load(int offset, int count, ResultCallback cb_result)
    {
        // The call is made inside Post; the clientcx captured here is where the result callback is
        // later posted.
        Post(clientcx =>
        {
            using (MemoryStream args = new MemoryStream())
            {
                // Offset and then count are written in this order into the argument buffer for
                // method number 1143.
                RemotingUtils.WriteInteger(offset, args);
                RemotingUtils.WriteInteger(count, args);
                _cx.CallMethod(_oid, 1143, args.ToArray(), new ResultCallback<byte[]>(result =>
                {
                    // With a null cb_result the reply bytes are dropped; otherwise they are
                    // wrapped in a Result and delivered via clientcx.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                }));
            }
        });
    }

    void Browser<PerformerAlbumsGroup, AlbumBrowserItem>.Discard()
    {
        Post(clientcx =>
        {
            using (MemoryStream args = new MemoryStream())
            {
                // Sends method 1144 with an empty argument buffer and no result callback, so the
                // caller gets no completion signal.
                _cx.CallMethod(_oid, 1144, args.ToArray());
            }
        });
    }

    string PerformerAlbumsGroup.Type
    {
        // Reads go through Read with a selector instead of touching the field directly, so they
        // use the shared-object base's access path.
        get { return Read<string>(self => self._backing__Eldelin_Broker_Api_PerformerAlbumsGroup_type); }
    }

    string PerformerAlbumsGroup.CollaboratorName
    {
        get { return Read<string>(self => self._backing__Eldelin_Broker_Api_PerformerAlbumsGroup_collaboratorname); }
    }

    DataList<AlbumBrowserItem> Browser<PerformerAlbumsGroup, AlbumBrowserItem>.Items
    {
        get { return Read<DataList<AlbumBrowserItem>>(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___items); }
    }
}
