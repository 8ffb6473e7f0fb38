/*
 * A client-side proxy for a remote tag object, identified by a remoting context and a numeric
 * object id. Populate decodes property values from a byte buffer into private backing fields. The
 * TagLite and TagBase interface properties then return those cached values through the base
 * class's Read with a selector lambda. On a later, non-initial Populate, the proxy calls
 * WriteBarrier, clears every field with Reset, decodes the new values, then raises the Changed
 * event. NotifyEvent handles no event ids.
 */
#pragma warning disable 1634, 1691, 612
using System;
using System.Text;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using ObjectDisposedException = System.ObjectDisposedException;
using Exception = System.Exception;
using StringBuilder = System.Text.StringBuilder;

    /// <summary>
    /// The shared-object base is parameterized with this proxy type itself, so Copy can return the
    /// concrete proxy type.
    /// </summary>
    public class Eldelin_Broker_Api_SmartTagLite_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SmartTagLite_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SmartTagLite
{
    /// <summary>
    /// The remoting context and object id are returned unchanged by the IReferenceTypeProxy
    /// members; the context also resolves nested object references during Populate.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// The backing fields are written only by Populate and cleared only by Reset.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_TagLite_filterkey;
    private string _backing__Eldelin_Broker_Api_TagLite_sortkey;
    private string _backing__Eldelin_Broker_Api_TagLite_name;
    private Zalsabex.Broker.Api.Profile _backing__Eldelin_Broker_Api_TagLite_profile;
    private string _backing__Eldelin_Broker_Api_TagLite_type;
    private string _backing__Eldelin_Broker_Api_TagLite_subtype;
    private bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;
    private bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;
    private bool _backing__Eldelin_Broker_Api_TagLite_isavailable;
    private DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;
    private DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;
    private System.Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;
    private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TagBase_broker;

    /// <summary>
    /// Only the identity is stored here; every cached property keeps its default until Populate
    /// runs.
    /// </summary>
    internal Eldelin_Broker_Api_SmartTagLite_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_SmartTagLite_Proxy Copy()
    {
        // MemberwiseClone is a shallow copy, so the clone shares the context and the same profile,
        // tags and broker references.
        var x = (Eldelin_Broker_Api_SmartTagLite_Proxy)MemberwiseClone();
        return x;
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
        // Every field goes back to its default so that a property absent from an update reads as
        // null, false or default, not its previous value.
        _backing__Eldelin_Broker_Api_TagLite_filterkey = null;
        _backing__Eldelin_Broker_Api_TagLite_sortkey = null;
        _backing__Eldelin_Broker_Api_TagLite_name = null;
        _backing__Eldelin_Broker_Api_TagLite_profile = null;
        _backing__Eldelin_Broker_Api_TagLite_type = null;
        _backing__Eldelin_Broker_Api_TagLite_subtype = null;
        _backing__Eldelin_Broker_Api_TagLite_isreadonly = false;
        _backing__Eldelin_Broker_Api_TagLite_isdeletable = false;
        _backing__Eldelin_Broker_Api_TagLite_isavailable = false;
        _backing__Eldelin_Broker_Api_TagLite_createdtime = default(DateTime);
        _backing__Eldelin_Broker_Api_TagLite_modifiedtime = default(DateTime);
        _backing__Eldelin_Broker_Api_TagLite_tags = null;
        _backing__Eldelin_Broker_Api_TagBase_tagid = default(System.Sooid);
        _backing__Eldelin_Broker_Api_TagBase_broker = null;
    }

    /// <summary>
    /// The buffer holds a sequence of flex-int property ids, each followed by its value, and ends
    /// with id 0. Because pos is passed by ref, the caller resumes right after the terminator.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On updates, WriteBarrier(false) is called before Reset, so it runs before any field is
        // cleared; the initial fill skips both because the fields are still default.
        if (!initial) { WriteBarrier(false); Reset(); }
        int id;
        // Id 0 is the terminator, so no property can be sent with wire id 0.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props directly and is translated to a local id. For example, if
            // props[5].LocalId is 3, the value after id 5 is read as a string into the name field.
            // An id past the array's end throws IndexOutOfRangeException.
            var p = props[id];
            switch(p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_TagLite_filterkey = RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_TagLite_sortkey = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_TagLite_name = RemotingUtils.ReadString(r, ref pos);
                break;
            case 4:
                // Object-valued properties are decoded by the context rather than RemotingUtils,
                // then cast to the interface type; a mismatched object throws
                // InvalidCastException.
                _backing__Eldelin_Broker_Api_TagLite_profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_TagLite_type = RemotingUtils.ReadString(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_TagLite_subtype = RemotingUtils.ReadString(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_TagLite_isreadonly = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_TagLite_isdeletable = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_TagLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_TagLite_createdtime = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            case 11:
                _backing__Eldelin_Broker_Api_TagLite_modifiedtime = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            case 12:
                // The tags list is also resolved as a remote object through the context.
                _backing__Eldelin_Broker_Api_TagLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
                break;
            case 13:
                // Local ids 13 and 14 fill the TagBase members, tag id and broker.
                _backing__Eldelin_Broker_Api_TagBase_tagid = RemotingUtils.ReadSooid(r, ref pos);
                break;
            case 14:
                _backing__Eldelin_Broker_Api_TagBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
                break;
            default:
                // Unrecognised local ids still have their value consumed by Skip, keeping pos
                // aligned with the next id.
                p.Skip(r, ref pos);
                break;
            }
        }
        // Changed fires only for updates, not the initial fill. It fires after all fields are
        // decoded, and each handler receives this proxy.
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_TagLite_ChangedEvent, (Action<Zalsabex.Broker.Api.TagLite> h)=>h.Invoke(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        // This type declares no remote events, so every event id throws MissingEventException with
        // the id in its message.
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// One static Event object is shared by every instance; it is passed to AddHandler and
    /// RemoveHandler to register each instance's handlers.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TagLite>> Eldelin_Broker_Api_TagLite_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TagLite>>();
    event Action<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Changed
    {
        add
        {
            // The cast is to the field's own declared type.
            AddHandler((Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TagLite>>)Eldelin_Broker_Api_TagLite_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler((Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TagLite>>)Eldelin_Broker_Api_TagLite_ChangedEvent, value);
        }
    }

    string Zalsabex.Broker.Api.TagLite.FilterKey
    {
        // Each getter passes a selector to Read instead of returning the field directly, so every
        // property access goes through the base class.
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_filterkey); }
    }

    string Zalsabex.Broker.Api.TagLite.SortKey
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_sortkey); }
    }

    string Zalsabex.Broker.Api.TagLite.Name
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_name); }
    }

    Zalsabex.Broker.Api.Profile Zalsabex.Broker.Api.TagLite.Profile
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_profile); }
    }

    string Zalsabex.Broker.Api.TagLite.Type
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_type); }
    }

    string Zalsabex.Broker.Api.TagLite.Subtype
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_subtype); }
    }

    bool Zalsabex.Broker.Api.TagLite.IsReadOnly
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_isreadonly); }
    }

    bool Zalsabex.Broker.Api.TagLite.IsDeletable
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_isdeletable); }
    }

    bool Zalsabex.Broker.Api.TagLite.IsAvailable
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_isavailable); }
    }

    DateTime Zalsabex.Broker.Api.TagLite.CreatedTime
    {
        // The time properties read as default(DateTime) until a Populate supplies local id 10 or
        // 11, and again after a Reset.
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_createdtime); }
    }

    DateTime Zalsabex.Broker.Api.TagLite.ModifiedTime
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_modifiedtime); }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Tags
    {
        // Tags is null until local id 12 arrives.
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagLite_tags); }
    }

    System.Sooid Zalsabex.Broker.Api.TagBase.TagId
    {
        // TagId and Broker implement the TagBase interface and are filled by local ids 13 and 14.
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagBase_tagid); }
    }

    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.TagBase.Broker
    {
        get { return Read(self=>self._backing__Eldelin_Broker_Api_TagBase_broker); }
    }

}
