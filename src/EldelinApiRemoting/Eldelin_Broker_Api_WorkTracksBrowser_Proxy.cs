/*
 * Keeps a client-side copy of a remote grouped work-tracks browser, holding its track filter info
 * and its list of track groups. Populate reads these from a property stream identified by wire
 * ids. On updates after the first, it clears the old values before decoding and raises Changed
 * once decoding is done. The getters read the cached values through Read. Discard posts a method
 * call with no arguments, and this browser has no Load call of its own.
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

public class Eldelin_Broker_Api_WorkTracksBrowser_Proxy : SharedObject<Eldelin_Broker_Api_WorkTracksBrowser_Proxy, RemotingThread>, IReferenceTypeProxy, WorkTracksBrowser, GroupedBrowser<WorkTracksBrowser, WorkTracksGroup, TrackBrowserItem>
{
    /// <summary>
    /// Decodes nested objects in Populate and sends calls to the object named by _oid.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Null until Populate sets them; Reset clears both before each refresh so omitted properties
    /// read as null.
    /// </summary>
    private TrackBrowserFilterInfo _backing__Eldelin_Broker_Api_WorkTracksBrowser_filterinfo;
    private DataList<WorkTracksGroup> _backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___groups;

    /// <summary>
    /// Static, so every proxy of this class shares one Event object that is passed to the handler
    /// and firing methods.
    /// </summary>
    private static Event<Action<WorkTracksBrowser>> Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___ChangedEvent = new Event<Action<WorkTracksBrowser>>();

    internal Eldelin_Broker_Api_WorkTracksBrowser_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_WorkTracksBrowser_Proxy Copy()
    {
        // MemberwiseClone copies references only, so the clone shares the context, id and cached
        // group list.
        return (Eldelin_Broker_Api_WorkTracksBrowser_Proxy)MemberwiseClone();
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
        _backing__Eldelin_Broker_Api_WorkTracksBrowser_filterinfo = null;
        _backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___groups = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Only refreshes call WriteBarrier(false) and Reset; the initial fill skips both and
        // raises no event.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int propertyId;
        // A zero property id ends the stream; each nonzero id is looked up in props to find its
        // LocalId.
        while ((propertyId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // LocalId 1 stores filter info and 2 stores the group list; other ids are passed to
            // Skip to move pos past their data.
            PropertyMapping p = props[propertyId];
            switch (p.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_WorkTracksBrowser_filterinfo = (TrackBrowserFilterInfo)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    // The group list is decoded by the context as an object and cast to the list
                    // of groups.
                    _backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___groups = (DataList<WorkTracksGroup>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // For example, if a refresh sends only the groups, handlers run with filter info
            // already reset to null.
            FireEvent<Action<WorkTracksBrowser>>(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___ChangedEvent, handler => handler(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This type defines no events, so every notification throws MissingEventException with the
        // id.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<WorkTracksBrowser> GroupedBrowser<WorkTracksBrowser, WorkTracksGroup, TrackBrowserItem>.Changed
    {
        add { AddHandler<Action<WorkTracksBrowser>>(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___ChangedEvent, value); }
        remove { RemoveHandler<Action<WorkTracksBrowser>>(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___ChangedEvent, value); }
    }

    void GroupedBrowser<WorkTracksBrowser, WorkTracksGroup, TrackBrowserItem>.Discard()
    {
        // Discard runs inside Post and sends method number 1140 with empty arguments and no result
        // callback.
        Post(clientcx =>
        {
            using (MemoryStream args = new MemoryStream())
            {
                _cx.CallMethod(_oid, 1140, args.ToArray());
            }
        });
    }

    TrackBrowserFilterInfo WorkTracksBrowser.FilterInfo
    {
        // Values are read through Read with a selector rather than from the field directly.
        get { return Read<TrackBrowserFilterInfo>(self => self._backing__Eldelin_Broker_Api_WorkTracksBrowser_filterinfo); }
    }

    DataList<WorkTracksGroup> GroupedBrowser<WorkTracksBrowser, WorkTracksGroup, TrackBrowserItem>.Groups
    {
        get { return Read<DataList<WorkTracksGroup>>(self => self._backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_WorkTracksBrowser__Eldelin_Broker_Api_WorkTracksGroup__Eldelin_Broker_Api_TrackBrowserItem___groups); }
    }
}
