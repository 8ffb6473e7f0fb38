/*
 * Client-side proxies mirror two remote objects, an improved playlist item and a playlist
 * improver, by caching their property values locally. Each proxy is built with a remoting context
 * and an object id. Populate decodes serialized property data into backing fields, and the
 * interface getters read those fields through the shared-object Read helper. The improver proxy
 * raises Changed after each non-initial update. Its CommitImprovements serializes a list of items
 * into a remote method call and posts the result back to the caller's client context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Represents a proxy to a remote object of type <see cref="ImprovedItem"/>.
/// </summary>
public class Eldelin_Broker_Api_ImprovedItem_Proxy : SharedObject<Eldelin_Broker_Api_ImprovedItem_Proxy, RemotingThread>, IReferenceTypeProxy, ImprovedItem
{
    /// <summary>
    /// The context decodes nested objects, serializes arguments and sends calls; the id names the
    /// remote object those calls target.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Backing fields hold the last decoded values. Populate writes them and the interface getters
    /// read them.
    /// </summary>
    private long _backing__Eldelin_Broker_Api_ImprovedItem_playlistitemid;
    private int _backing__Eldelin_Broker_Api_ImprovedItem_index;
    private PlaylistItem _backing__Eldelin_Broker_Api_ImprovedItem_olditem;
    private PlaylistItem _backing__Eldelin_Broker_Api_ImprovedItem_newitem;

    internal Eldelin_Broker_Api_ImprovedItem_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ImprovedItem_Proxy Copy()
    {
        return (Eldelin_Broker_Api_ImprovedItem_Proxy)MemberwiseClone();
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every field to zero or null so a property missing from an update does not keep its
    /// earlier value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_ImprovedItem_playlistitemid = 0L;
        _backing__Eldelin_Broker_Api_ImprovedItem_index = 0;
        _backing__Eldelin_Broker_Api_ImprovedItem_olditem = null;
        _backing__Eldelin_Broker_Api_ImprovedItem_newitem = null;
    }

    /// <summary>
    /// Data is a sequence of (flex-int index, value) pairs ended by index 0. The index selects an
    /// entry in props, and its LocalId picks the field. Pos ends just past the terminator, so the
    /// caller can keep reading from there.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] data, ref int pos)
    {
        if (!initial)
        {
            // A non-initial update replaces the whole property set rather than merging into it.
            // For example, an update carrying only index 2 leaves PlaylistItemId at 0.
            base.WriteBarrier(false);
            Reset();
        }
        int index;
        while ((index = RemotingUtils.ReadFlexInt(data, ref pos)) != 0)
        {
            // Index 0 is the terminator, so props[0] is never reached here. An index past the
            // array's end throws IndexOutOfRangeException.
            PropertyMapping mapping = props[index];
            switch (mapping.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_ImprovedItem_playlistitemid = RemotingUtils.ReadLong(data, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_ImprovedItem_index = RemotingUtils.ReadInteger(data, ref pos);
                    break;
                case 3:
                    // Nested objects are decoded by the context. The cast throws
                    // InvalidCastException if the result is another type.
                    _backing__Eldelin_Broker_Api_ImprovedItem_olditem = (PlaylistItem)_cx.GetObject(data, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_ImprovedItem_newitem = (PlaylistItem)_cx.GetObject(data, ref pos);
                    break;
                // Skipping the value of an unmapped property keeps pos aligned on the next index,
                // so the loop can continue.
                default:
                    mapping.Skip(data, ref pos);
                    break;
            }
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This type handles no events, so any event id sent to this proxy raises an exception.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    long ImprovedItem.PlaylistItemId
    {
        // Each getter reads its field through base Read with a selector on the instance instead of
        // returning the field directly.
        get { return base.Read<long>(self => self._backing__Eldelin_Broker_Api_ImprovedItem_playlistitemid); }
    }

    int ImprovedItem.Index
    {
        get { return base.Read<int>(self => self._backing__Eldelin_Broker_Api_ImprovedItem_index); }
    }

    PlaylistItem ImprovedItem.OldItem
    {
        get { return base.Read<PlaylistItem>(self => self._backing__Eldelin_Broker_Api_ImprovedItem_olditem); }
    }

    PlaylistItem ImprovedItem.NewItem
    {
        get { return base.Read<PlaylistItem>(self => self._backing__Eldelin_Broker_Api_ImprovedItem_newitem); }
    }
}

/// <summary>
/// Represents a proxy to a remote object of type <see cref="PlaylistImprover"/>.
/// </summary>
public class Eldelin_Broker_Api_PlaylistImprover_Proxy : SharedObject<Eldelin_Broker_Api_PlaylistImprover_Proxy, RemotingThread>, IReferenceTypeProxy, PlaylistImprover
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private PlaylistImproverType _backing__Eldelin_Broker_Api_PlaylistImprover_improvertype;
    private int _backing__Eldelin_Broker_Api_PlaylistImprover_improvecount;
    private DataList<ImprovedItem> _backing__Eldelin_Broker_Api_PlaylistImprover_improveditems;

    /// <summary>
    /// The event object is static and shared by all improver proxies. Firing passes the proxy
    /// itself to each handler.
    /// </summary>
    private static Event<Action<PlaylistImprover>> Eldelin_Broker_Api_PlaylistImprover_ChangedEvent = new Event<Action<PlaylistImprover>>();

    internal Eldelin_Broker_Api_PlaylistImprover_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_PlaylistImprover_Proxy Copy()
    {
        return (Eldelin_Broker_Api_PlaylistImprover_Proxy)MemberwiseClone();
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
        _backing__Eldelin_Broker_Api_PlaylistImprover_improvertype = default(PlaylistImproverType);
        _backing__Eldelin_Broker_Api_PlaylistImprover_improvecount = 0;
        _backing__Eldelin_Broker_Api_PlaylistImprover_improveditems = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] data, ref int pos)
    {
        if (!initial)
        {
            base.WriteBarrier(false);
            // As in the item proxy, fields absent from a later update fall back to defaults.
            Reset();
        }
        int index;
        while ((index = RemotingUtils.ReadFlexInt(data, ref pos)) != 0)
        {
            PropertyMapping mapping = props[index];
            switch (mapping.LocalId)
            {
                case 1:
                    // The integer is cast to the enum with no range check, so unknown values pass
                    // through as undefined members.
                    _backing__Eldelin_Broker_Api_PlaylistImprover_improvertype = (PlaylistImproverType)RemotingUtils.ReadInteger(data, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_PlaylistImprover_improvecount = RemotingUtils.ReadInteger(data, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_PlaylistImprover_improveditems = (DataList<ImprovedItem>)_cx.GetObject(data, ref pos);
                    break;
                default:
                    mapping.Skip(data, ref pos);
                    break;
            }
        }
        // Changed fires only for updates after the first, and only once every field is decoded, so
        // handlers see the complete new state.
        if (!initial)
        {
            base.FireEvent<Action<PlaylistImprover>>(Eldelin_Broker_Api_PlaylistImprover_ChangedEvent, handler => handler(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<PlaylistImprover> PlaylistImprover.Changed
    {
        add { base.AddHandler<Action<PlaylistImprover>>(Eldelin_Broker_Api_PlaylistImprover_ChangedEvent, value); }
        remove { base.RemoveHandler<Action<PlaylistImprover>>(Eldelin_Broker_Api_PlaylistImprover_ChangedEvent, value); }
    }

    void PlaylistImprover.CommitImprovements(IList<ImprovedItem> new_items, Base.ResultCallback cb_done)
    {
        // Serialization and the call run inside the posted action, so a null new_items fails there
        // and not at the caller.
        Post(new Action<ClientContext>(clientcx =>
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The layout is a reserved length slot, then the item count, then each item's
                // encoding. EndLengthPrefix fills the slot afterward. Two items give the length,
                // 2, then two object encodings.
                int lengthPos = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(new_items.Count, stream);
                foreach (ImprovedItem item in new_items)
                {
                    _cx.PutObject(item, stream, false);
                }
                RemotingUtils.EndLengthPrefix(stream, lengthPos);
                // The call targets this proxy's object id and carries the whole stream's bytes.
                _cx.CallMethod(_oid, 847, stream.ToArray(), new Base.ResultCallback<byte[]>(result =>
                {
                    // The callback is optional. When given, it is posted back to the client
                    // context that ran the outer action, with the raw result wrapped in a new
                    // Result.
                    if (cb_done != null)
                        clientcx.Post(new Action(() => cb_done(new Base.Result((Base.Result)result))));
                }));
            }
        }));
    }

    PlaylistImproverType PlaylistImprover.ImproverType
    {
        // Like the item proxy's getters, these read cached state set by the most recent Populate.
        get { return base.Read<PlaylistImproverType>(self => self._backing__Eldelin_Broker_Api_PlaylistImprover_improvertype); }
    }

    int PlaylistImprover.ImproveCount
    {
        get { return base.Read<int>(self => self._backing__Eldelin_Broker_Api_PlaylistImprover_improvecount); }
    }

    DataList<ImprovedItem> PlaylistImprover.ImprovedItems
    {
        get { return base.Read<DataList<ImprovedItem>>(self => self._backing__Eldelin_Broker_Api_PlaylistImprover_improveditems); }
    }
}
