/*
 * Client-side proxy for a remote smart tag: it caches the object's property values locally,
 * decodes property updates and event notifications from byte buffers, and forwards method calls
 * through a remoting context. The context and object id given at construction name the remote
 * object for every call. Populate fills the cached fields from a stream of property ids, and each
 * property getter hands back one of those fields through the base class's Read helper. Remote
 * methods serialize their arguments into a byte array, call through the context with a numeric
 * method id, decode the reply, and post the result to the ClientContext supplied by Post. Change
 * and deletion notifications reach subscribers through two static Event objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

#region Proxies

#region Eldelin_Broker_Api_SmartTag_Proxy

/// <summary>
/// One set of cached fields answers for each of the listed tag interfaces, and IReferenceTypeProxy
/// exposes the context and object id to the remoting layer.
/// </summary>
public class Eldelin_Broker_Api_SmartTag_Proxy : SharedObject<Eldelin_Broker_Api_SmartTag_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SmartTag, Zalsabex.Broker.Api.Tag, Zalsabex.Broker.Api.TagLite, Zalsabex.Broker.Api.TagBase, Zalsabex.Broker.Api.SmartTagLite {
    /// <summary>
    /// Every remote call goes through this context, and Populate and the reply decoders pass it
    /// encoded references to turn into objects via GetObject.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object; it is sent with every CallMethod and reported through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long             _oid;

    /// <summary>
    /// Static, so a single deletion Event object exists for the whole class, and every instance
    /// passes it to AddHandler, RemoveHandler and FireEvent; NotifyEvent fires it for event id 160.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Tag>>        Eldelin_Broker_Api_Tag_DeletedEvent        = new Event<Action<Zalsabex.Broker.Api.Tag>>();
    /// <summary>
    /// Likewise a single static change Event object, fired at the end of each non-initial Populate.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.TagLite>>    Eldelin_Broker_Api_TagLite_ChangedEvent    = new Event<Action<Zalsabex.Broker.Api.TagLite>>();


    internal Eldelin_Broker_Api_SmartTag_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone shares the context, the object id and the
    /// objects referenced by the cached fields (images, lists, profile, broker), while value fields
    /// such as the flags and times are copied.
    /// </summary>
    protected override Eldelin_Broker_Api_SmartTag_Proxy Copy() {
        var h = (Eldelin_Broker_Api_SmartTag_Proxy)MemberwiseClone();
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Cached property values, one per LocalId handled in Populate (1 to 18, in declaration order);
    /// they hold their defaults until Populate sets them.
    /// </summary>
    string _backing__Eldelin_Broker_Api_SmartTag_criteriatype;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Tag_image;
    string _backing__Eldelin_Broker_Api_Tag_description;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> _backing__Eldelin_Broker_Api_Tag_sampleimages;
    string _backing__Eldelin_Broker_Api_TagLite_filterkey;
    string _backing__Eldelin_Broker_Api_TagLite_sortkey;
    string _backing__Eldelin_Broker_Api_TagLite_name;
    Zalsabex.Broker.Api.Profile _backing__Eldelin_Broker_Api_TagLite_profile;
    string _backing__Eldelin_Broker_Api_TagLite_type;
    string _backing__Eldelin_Broker_Api_TagLite_subtype;
    bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;
    bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;
    bool _backing__Eldelin_Broker_Api_TagLite_isavailable;
    DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;
    DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;
    Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TagBase_broker;

    /// <summary>
    /// Returns all 18 cached fields to null or their type's default, so a property missing from a
    /// later update reads as empty rather than keeping its old value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_SmartTag_criteriatype = null;
        _backing__Eldelin_Broker_Api_Tag_image = null;
        _backing__Eldelin_Broker_Api_Tag_description = null;
        _backing__Eldelin_Broker_Api_Tag_sampleimages = null;
        _backing__Eldelin_Broker_Api_TagLite_filterkey = null;
        _backing__Eldelin_Broker_Api_TagLite_sortkey = null;
        _backing__Eldelin_Broker_Api_TagLite_name = null;
        _backing__Eldelin_Broker_Api_TagLite_profile = null;
        _backing__Eldelin_Broker_Api_TagLite_type = null;
        _backing__Eldelin_Broker_Api_TagLite_subtype = null;
        _backing__Eldelin_Broker_Api_TagLite_isreadonly = default(bool);
        _backing__Eldelin_Broker_Api_TagLite_isdeletable = default(bool);
        _backing__Eldelin_Broker_Api_TagLite_isavailable = default(bool);
        _backing__Eldelin_Broker_Api_TagLite_createdtime = default(DateTime);
        _backing__Eldelin_Broker_Api_TagLite_modifiedtime = default(DateTime);
        _backing__Eldelin_Broker_Api_TagLite_tags = null;
        _backing__Eldelin_Broker_Api_TagBase_tagid = default(Sooid);
        _backing__Eldelin_Broker_Api_TagBase_broker = null;
    }


    /// <summary>
    /// Reads (property id, value) pairs from r starting at pos until an id of 0; pos is left just
    /// after that terminator so the caller can keep reading the buffer. Wire ids index into props,
    /// so each must be a valid index or an IndexOutOfRangeException is thrown; the mapped LocalId,
    /// not the wire id, picks the field.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // For an update (initial false), WriteBarrier(false) is called first and then Reset clears
        // the cache, so after the loop only properties present in this buffer hold values.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // Example: bytes encoding id 3, a string, then 0, with props[3].LocalId equal to 7, set
        // the name field and end the loop after one pass.
        while (0 != (id = RemotingUtils.ReadFlexInt(r, ref pos))) {
            var p = props[id];
            switch (p.LocalId) {
            // Plain values are read with RemotingUtils readers. Object-valued fields (cases 2, 4,
            // 8, 16, 18) go through _cx.GetObject and are cast, so an object of another type
            // throws InvalidCastException.
            case 1: {
                _backing__Eldelin_Broker_Api_SmartTag_criteriatype = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 2: {
                _backing__Eldelin_Broker_Api_Tag_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                break;
            }
            case 3: {
                _backing__Eldelin_Broker_Api_Tag_description = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 4: {
                _backing__Eldelin_Broker_Api_Tag_sampleimages = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos);
                break;
            }
            case 5: {
                _backing__Eldelin_Broker_Api_TagLite_filterkey = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 6: {
                _backing__Eldelin_Broker_Api_TagLite_sortkey = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 7: {
                _backing__Eldelin_Broker_Api_TagLite_name = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 8: {
                _backing__Eldelin_Broker_Api_TagLite_profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                break;
            }
            case 9: {
                _backing__Eldelin_Broker_Api_TagLite_type = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 10: {
                _backing__Eldelin_Broker_Api_TagLite_subtype = RemotingUtils.ReadString(r, ref pos);
                break;
            }
            case 11: {
                _backing__Eldelin_Broker_Api_TagLite_isreadonly = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            }
            case 12: {
                _backing__Eldelin_Broker_Api_TagLite_isdeletable = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            }
            case 13: {
                _backing__Eldelin_Broker_Api_TagLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            }
            case 14: {
                _backing__Eldelin_Broker_Api_TagLite_createdtime = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            }
            case 15: {
                _backing__Eldelin_Broker_Api_TagLite_modifiedtime = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            }
            case 16: {
                _backing__Eldelin_Broker_Api_TagLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
                break;
            }
            case 17: {
                _backing__Eldelin_Broker_Api_TagBase_tagid = RemotingUtils.ReadSooid(r, ref pos);
                break;
            }
            case 18: {
                _backing__Eldelin_Broker_Api_TagBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;
            }
            // An unknown local id still has its value consumed by the mapping's Skip, which keeps
            // pos aligned with the next id; without it the rest of the buffer would be misread.
            default: {
                p.Skip(r, ref pos);
                break;
            }
            }
        }
        // Changed fires only after the whole buffer is decoded, so handlers see the complete new
        // state; the first population raises no event.
        if (!initial) {
            FireEvent<Action<Zalsabex.Broker.Api.TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, (Action<Zalsabex.Broker.Api.TagLite> h) => h((Zalsabex.Broker.Api.TagLite)this));
        }
    }
    /// <summary>
    /// Dispatches a remote event by id: 160 raises Deleted without reading anything from r, and any
    /// other id throws MissingEventException naming the id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        case 160: {
            FireEvent<Action<Zalsabex.Broker.Api.Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, (Action<Zalsabex.Broker.Api.Tag> h) => h((Zalsabex.Broker.Api.Tag)this));
            return;
        }
        }
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    /// <summary>
    /// Subscriptions go to the base class together with the static Deleted event object.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Tag> Zalsabex.Broker.Api.Tag.Deleted {
        add { AddHandler<Action<Zalsabex.Broker.Api.Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, value); }
        remove { RemoveHandler<Action<Zalsabex.Broker.Api.Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, value); }
    }
    /// <summary>
    /// Same pattern for Changed, using the static change event object.
    /// </summary>
    event Action<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Changed {
        add { AddHandler<Action<Zalsabex.Broker.Api.TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
        remove { RemoveHandler<Action<Zalsabex.Broker.Api.TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
    }
    /// <summary>
    /// Sends method 855 with an empty argument buffer and decodes the reply as one object starting
    /// at offset 0. The work runs inside Post, and the result is posted back to the ClientContext
    /// that Post supplies; with a null callback the call is still made but its outcome is dropped.
    /// </summary>
    void Zalsabex.Broker.Api.SmartTag.GetCriteria(Base.ResultCallback<Zalsabex.Broker.Api.SmartTagCriteria> cb_result) {
        Post((ClientContext clientcx) => {
            using (var w = new MemoryStream())
            {
                _cx.CallMethod(_oid, 855, w.ToArray(), (Base.Result<byte[]> result) => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var b = result.Value;
                        var ret = (Zalsabex.Broker.Api.SmartTagCriteria)_cx.GetObject(b, ref r);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.SmartTagCriteria>(ret)));
                    } else {
                        // On failure the byte result is converted to a plain Base.Result, so its
                        // failure carries over into the typed result.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.SmartTagCriteria>((Base.Result)result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Sends method 856 with max_count as the only argument; decoding and the null-callback rule
    /// follow GetCriteria.
    /// </summary>
    void Zalsabex.Broker.Api.Tag.GetImages(int max_count, Base.ResultCallback<IList<Zalsabex.Broker.Api.Image>> cb_result) {
        Post((ClientContext clientcx) => {
            using (var w = new MemoryStream())
            {
                RemotingUtils.WriteInteger(max_count, w);
                _cx.CallMethod(_oid, 856, w.ToArray(), (Base.Result<byte[]> result) => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var b = result.Value;
                        // The reply starts with an integer that is read and discarded, then the
                        // element count, then that many encoded objects. For example, an integer,
                        // then 2, then two images yields a list of two images. A negative count
                        // makes the List constructor throw ArgumentOutOfRangeException.
                        RemotingUtils.ReadInteger(b, ref r);
                        var ret_count = RemotingUtils.ReadInteger(b, ref r);
                        IList<Zalsabex.Broker.Api.Image> ret = new List<Zalsabex.Broker.Api.Image>(ret_count);
                        for (int i = 0; i < ret_count; i++) {
                            var image = (Zalsabex.Broker.Api.Image)_cx.GetObject(b, ref r);
                            ret.Add(image);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.Image>>(ret)));
                    } else {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.Image>>((Base.Result)result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Each getter returns its cached field through the base class's Read helper, passing a
    /// selector over self; values come from the last Populate, or are defaults before the first
    /// one.
    /// </summary>
    string Zalsabex.Broker.Api.SmartTag.CriteriaType { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_SmartTag_criteriatype);
    } }
    Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.Tag.Image { get {
        return Read<Zalsabex.Broker.Api.Image>(self => self._backing__Eldelin_Broker_Api_Tag_image);
    } }
    string Zalsabex.Broker.Api.Tag.Description { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_Tag_description);
    } }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> Zalsabex.Broker.Api.Tag.SampleImages { get {
        return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>(self => self._backing__Eldelin_Broker_Api_Tag_sampleimages);
    } }
    string Zalsabex.Broker.Api.TagLite.FilterKey { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_TagLite_filterkey);
    } }
    string Zalsabex.Broker.Api.TagLite.SortKey { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_TagLite_sortkey);
    } }
    string Zalsabex.Broker.Api.TagLite.Name { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_TagLite_name);
    } }
    Zalsabex.Broker.Api.Profile Zalsabex.Broker.Api.TagLite.Profile { get {
        return Read<Zalsabex.Broker.Api.Profile>(self => self._backing__Eldelin_Broker_Api_TagLite_profile);
    } }
    string Zalsabex.Broker.Api.TagLite.Type { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_TagLite_type);
    } }
    string Zalsabex.Broker.Api.TagLite.Subtype { get {
        return Read<string>(self => self._backing__Eldelin_Broker_Api_TagLite_subtype);
    } }
    /// <summary>
    /// The three flags are bools, so after Reset or before any update they read as false rather
    /// than missing.
    /// </summary>
    bool Zalsabex.Broker.Api.TagLite.IsReadOnly { get {
        return Read<bool>(self => self._backing__Eldelin_Broker_Api_TagLite_isreadonly);
    } }
    bool Zalsabex.Broker.Api.TagLite.IsDeletable { get {
        return Read<bool>(self => self._backing__Eldelin_Broker_Api_TagLite_isdeletable);
    } }
    bool Zalsabex.Broker.Api.TagLite.IsAvailable { get {
        return Read<bool>(self => self._backing__Eldelin_Broker_Api_TagLite_isavailable);
    } }
    /// <summary>
    /// Both times read as default(DateTime) until an update carrying ids 14 or 15 arrives.
    /// </summary>
    DateTime Zalsabex.Broker.Api.TagLite.CreatedTime { get {
        return Read<DateTime>(self => self._backing__Eldelin_Broker_Api_TagLite_createdtime);
    } }
    DateTime Zalsabex.Broker.Api.TagLite.ModifiedTime { get {
        return Read<DateTime>(self => self._backing__Eldelin_Broker_Api_TagLite_modifiedtime);
    } }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Tags { get {
        return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>>(self => self._backing__Eldelin_Broker_Api_TagLite_tags);
    } }
    /// <summary>
    /// TagId is a Sooid value, so after Reset it holds default(Sooid) rather than null.
    /// </summary>
    Sooid Zalsabex.Broker.Api.TagBase.TagId { get {
        return Read<Sooid>(self => self._backing__Eldelin_Broker_Api_TagBase_tagid);
    } }
    /// <summary>
    /// Broker is one of the object-valued fields decoded through GetObject in case 18, so it stays
    /// null until an update supplies it.
    /// </summary>
    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.TagBase.Broker { get {
        return Read<Zalsabex.Broker.Api.Broker>(self => self._backing__Eldelin_Broker_Api_TagBase_broker);
    } }
}
#endregion

#endregion
