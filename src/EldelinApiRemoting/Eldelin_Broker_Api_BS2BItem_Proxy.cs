#pragma warning disable 1591, 0108

using System;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using MusicDb;

public class Eldelin_Broker_Api_BS2BItem_Proxy : SharedObject<Eldelin_Broker_Api_BS2BItem_Proxy, RemotingThread>, IReferenceTypeProxy, BS2BItem
{
    /// <summary>
    /// Context used to resolve nested objects in Populate and to send the setters' method calls.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object in every CallMethod and is exposed through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// Cached property values, written only by Populate and Reset and read by the getters below.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_BS2BItem_supportspreset;
    DataList<string> _backing__Eldelin_Broker_Api_BS2BItem_supportedpresets;
    string _backing__Eldelin_Broker_Api_BS2BItem_preset;
    bool _backing__Eldelin_Broker_Api_BS2BItem_supportscutfrequency;
    int _backing__Eldelin_Broker_Api_BS2BItem_mincutfrequency;
    int _backing__Eldelin_Broker_Api_BS2BItem_maxcutfrequency;
    int _backing__Eldelin_Broker_Api_BS2BItem_cutfrequency;
    bool _backing__Eldelin_Broker_Api_BS2BItem_supportsfeedleveldb;
    double _backing__Eldelin_Broker_Api_BS2BItem_minfeedleveldb;
    double _backing__Eldelin_Broker_Api_BS2BItem_maxfeedleveldb;
    double _backing__Eldelin_Broker_Api_BS2BItem_feedleveldb;

    internal Eldelin_Broker_Api_BS2BItem_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    #region IOwned<RemotingThread>

    protected override Eldelin_Broker_Api_BS2BItem_Proxy Copy()
    {
        // MemberwiseClone is shallow: the copy shares _cx and the same DataList reference, while
        // the value-type fields are copied.
        var that = (Eldelin_Broker_Api_BS2BItem_Proxy)MemberwiseClone();
        return that;
    }

    #endregion

    #region IReferenceTypeProxy

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid;  } }

    #endregion

    #region Proxy machinery

    /// <summary>
    /// Sets every cached field to its default (false, null, 0 or 0.0), so a property missing from
    /// an update does not keep a stale value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_BS2BItem_supportspreset = default(bool);
        _backing__Eldelin_Broker_Api_BS2BItem_supportedpresets = default(DataList<string>);
        _backing__Eldelin_Broker_Api_BS2BItem_preset = default(string);
        _backing__Eldelin_Broker_Api_BS2BItem_supportscutfrequency = default(bool);
        _backing__Eldelin_Broker_Api_BS2BItem_mincutfrequency = default(int);
        _backing__Eldelin_Broker_Api_BS2BItem_maxcutfrequency = default(int);
        _backing__Eldelin_Broker_Api_BS2BItem_cutfrequency = default(int);
        _backing__Eldelin_Broker_Api_BS2BItem_supportsfeedleveldb = default(bool);
        _backing__Eldelin_Broker_Api_BS2BItem_minfeedleveldb = default(double);
        _backing__Eldelin_Broker_Api_BS2BItem_maxfeedleveldb = default(double);
        _backing__Eldelin_Broker_Api_BS2BItem_feedleveldb = default(double);
    }

    /// <summary>
    /// Reads tag/value pairs from r, starting at pos, until it reads a tag of 0. Each tag indexes
    /// props, and that mapping's LocalId picks the field. For example, a tag t whose
    /// props[t].LocalId is 7 reads an integer into the cut frequency field. pos is passed by
    /// reference, so the caller continues reading after the terminator.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // For an update (initial is false), WriteBarrier(false) is called and the cache is cleared
        // before reading. The initial fill skips both and raises no Changed event.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int t;
        while ((t = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[t];
            switch (p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_BS2BItem_supportspreset = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                // Unlike the scalar fields, the list is read through the context's GetObject and
                // then cast, so a non-null object of another type throws InvalidCastException.
                _backing__Eldelin_Broker_Api_BS2BItem_supportedpresets = (DataList<string>)_cx.GetObject(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_BS2BItem_preset = RemotingUtils.ReadString(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_BS2BItem_supportscutfrequency = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_BS2BItem_mincutfrequency = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_BS2BItem_maxcutfrequency = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_BS2BItem_cutfrequency = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_BS2BItem_supportsfeedleveldb = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_BS2BItem_minfeedleveldb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_BS2BItem_maxfeedleveldb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            case 11:
                _backing__Eldelin_Broker_Api_BS2BItem_feedleveldb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            default:
                // An unrecognised local id still has its value consumed by the mapping's Skip,
                // which keeps pos aligned with the next tag.
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial)
        {
            // Subscribers are told about an update only after every field in it has been read.
            FireEvent(Eldelin_Broker_Api_BS2BItem_ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// No event ids are handled here, so every id throws MissingEventException; Changed is raised
    /// from Populate instead.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    #endregion

    #region Implementation of interface Zalsabex.Broker.Api.BS2BItem

    event Action<BS2BItem> BS2BItem.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_BS2BItem_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_BS2BItem_ChangedEvent, value); }
    }

    /// <summary>
    /// Static key shared by every proxy instance and passed to AddHandler, RemoveHandler and
    /// FireEvent.
    /// </summary>
    static Event<Action<BS2BItem>> Eldelin_Broker_Api_BS2BItem_ChangedEvent = new Event<Action<BS2BItem>>();

    void BS2BItem.SetPreset(string value, ResultCallback cb_result)
    {
        // The call is built inside Post, and the result callback is posted back to clientcx. A
        // null cb_result means the result is discarded.
        Post(clientcx =>
        {
            using (var os = new System.IO.MemoryStream())
            {
                // ToArray copies the bytes before the using block disposes the stream, so
                // CallMethod receives its own array.
                RemotingUtils.WriteString(value, os);
                // 357, 358 and 359 are the method ids for SetPreset, SetCutFrequency and
                // SetFeedLevelDb. The same id must be used on the receiving side.
                _cx.CallMethod(_oid, 357, os.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    void BS2BItem.SetCutFrequency(int value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var os = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteInteger(value, os);
                _cx.CallMethod(_oid, 358, os.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    void BS2BItem.SetFeedLevelDb(double value, ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var os = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteDouble(value, os);
                _cx.CallMethod(_oid, 359, os.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Each getter returns the cached value through Read and makes no remote call. Before any
    /// Populate, or right after an update that omits a property, that property reads as its
    /// default.
    /// </summary>
    bool BS2BItem.SupportsPreset { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_supportspreset); } }
    DataList<string> BS2BItem.SupportedPresets { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_supportedpresets); } }
    string BS2BItem.Preset { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_preset); } }
    bool BS2BItem.SupportsCutFrequency { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_supportscutfrequency); } }
    int BS2BItem.MinCutFrequency { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_mincutfrequency); } }
    int BS2BItem.MaxCutFrequency { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_maxcutfrequency); } }
    int BS2BItem.CutFrequency { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_cutfrequency); } }
    bool BS2BItem.SupportsFeedLevelDb { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_supportsfeedleveldb); } }
    double BS2BItem.MinFeedLevelDb { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_minfeedleveldb); } }
    double BS2BItem.MaxFeedLevelDb { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_maxfeedleveldb); } }
    double BS2BItem.FeedLevelDb { get { return Read(self => self._backing__Eldelin_Broker_Api_BS2BItem_feedleveldb); } }

    #endregion
}
