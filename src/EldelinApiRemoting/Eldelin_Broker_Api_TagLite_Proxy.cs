/*
 * A client-side proxy for one remote TagLite object. It caches the object's twelve own properties
 * and the two it inherits from TagBase, and exposes them read-only through explicit interface
 * getters. Data arrives through Populate, which decodes a stream of id-tagged values into the
 * backing fields. On any fill after the first, Populate clears everything before decoding and
 * raises Changed with this proxy once decoding is done. The wire format follows the TagBase proxy,
 * with the TagBase properties at local ids 13 and 14.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_TagLite_Proxy : SharedObject<Eldelin_Broker_Api_TagLite_Proxy,Zalsabex.Broker.RemotingThread>,IReferenceTypeProxy,TagLite
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    
    private string _backing__Eldelin_Broker_Api_TagLite_filterkey;
    private string _backing__Eldelin_Broker_Api_TagLite_sortkey;
    private string _backing__Eldelin_Broker_Api_TagLite_name;
    private Profile _backing__Eldelin_Broker_Api_TagLite_profile;
    private string _backing__Eldelin_Broker_Api_TagLite_type;
    private string _backing__Eldelin_Broker_Api_TagLite_subtype;
    private bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;
    private bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;
    private bool _backing__Eldelin_Broker_Api_TagLite_isavailable;
    private System.DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;
    private System.DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;
    private Zalsabex.Broker.Api.DataList<TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;
    
    /// <summary>
    /// This field is static, so one Event object serves every TagLite proxy. Subscribing and firing
    /// both go through the base AddHandler, RemoveHandler and FireEvent with this object.
    /// </summary>
    private static Event<Action<TagLite>> Eldelin_Broker_Api_TagLite_ChangedEvent = new Event<Action<TagLite>>();
    
    /// <summary>
    /// These TagBase fields live on this proxy too, so it answers TagBase.TagId and TagBase.Broker
    /// from its own state.
    /// </summary>
    private System.Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;
    private Broker _backing__Eldelin_Broker_Api_TagBase_broker;
    
    internal Eldelin_Broker_Api_TagLite_Proxy(IRemotingContext cx, long oid)
    {
	    _cx = cx;
	    _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the Profile, Broker and tag-list references
    /// with the original.
    /// </summary>
    protected override Eldelin_Broker_Api_TagLite_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_TagLite_Proxy) MemberwiseClone();
        return p;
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
    /// Sets every field to its type default, including the two TagBase ones. Strings and references
    /// become null, flags become false, the times become default DateTime and the id becomes a
    /// default Sooid.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_TagLite_filterkey = null;
        _backing__Eldelin_Broker_Api_TagLite_sortkey = null;
        _backing__Eldelin_Broker_Api_TagLite_name = null;
        _backing__Eldelin_Broker_Api_TagLite_profile = null;
        _backing__Eldelin_Broker_Api_TagLite_type = null;
        _backing__Eldelin_Broker_Api_TagLite_subtype = null;
        _backing__Eldelin_Broker_Api_TagLite_isreadonly = false;
        _backing__Eldelin_Broker_Api_TagLite_isdeletable = false;
        _backing__Eldelin_Broker_Api_TagLite_isavailable = false;
        _backing__Eldelin_Broker_Api_TagLite_createdtime = new System.DateTime();
        _backing__Eldelin_Broker_Api_TagLite_modifiedtime = new System.DateTime();
        _backing__Eldelin_Broker_Api_TagLite_tags = null;
        _backing__Eldelin_Broker_Api_TagBase_tagid = new System.Sooid();
        _backing__Eldelin_Broker_Api_TagBase_broker = null;
    }
    
    /// <summary>
    /// props maps wire ids to mappings. initial is true for the first fill, when the fields still
    /// hold their defaults and Changed must not fire. pos moves past everything read and ends just
    /// after the closing 0.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
    	// On a later update, WriteBarrier(false) runs and then Reset, so the result reflects only
    	// this stream. For example, if the stream carries only name "a", every other property
    	// reads as its default afterward.
    	if(!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // Reads id/value pairs until an id of 0. The id must be below props.Length, and the
        // mapping's LocalId chooses which case runs.
        while((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[id];
            switch(p.LocalId)
            {
                case 1:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_filterkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                case 2:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_sortkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                case 3:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                case 4:
                    {
                        // The context reads object-valued properties from the stream, and the
                        // result is cast to the field's type.
                        _backing__Eldelin_Broker_Api_TagLite_profile = (Profile)_cx.GetObject(r, ref pos);
                        break;
                    }
                case 5:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_type = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                case 6:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_subtype = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                case 7:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_isreadonly = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                case 8:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_isdeletable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                case 9:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_isavailable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                case 10:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_createdtime = Zalsabex.Broker.Remoting.RemotingUtils.ReadDateTime(r, ref pos);
                        break;
                    }
                case 11:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_modifiedtime = Zalsabex.Broker.Remoting.RemotingUtils.ReadDateTime(r, ref pos);
                        break;
                    }
                case 12:
                    {
                        _backing__Eldelin_Broker_Api_TagLite_tags = (Zalsabex.Broker.Api.DataList<TagLite>)_cx.GetObject(r, ref pos);
                        break;
                    }
                case 13:
                    {
                        _backing__Eldelin_Broker_Api_TagBase_tagid = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos);
                        break;
                    }
                case 14:
                    {
                        _backing__Eldelin_Broker_Api_TagBase_broker = (Broker)_cx.GetObject(r, ref pos);
                        break;
                    }
                default:
                    {
                        // Local ids this proxy does not know are consumed by the mapping's Skip,
                        // so the next id is read from the correct position.
                        p.Skip(r, ref pos);
                        break;
                    }
            }
        }
        // Changed fires only after the whole stream is decoded, so handlers see all the new values
        // together. The initial fill raises nothing.
        if(!initial)
        {
            FireEvent(Eldelin_Broker_Api_TagLite_ChangedEvent, h => h(this));
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        int id = eid;
        switch(id)
        {
            default:
                {
                    // TagLite declares no remote events, so every incoming event id throws
                    // MissingEventException.
                    throw new MissingEventException("unknown event id: " + eid);
                }
        }
    }
    
    /// <summary>
    /// Handlers are kept in the static event object through the base class's add and remove
    /// methods, not in a field of this instance.
    /// </summary>
    event Action<TagLite> TagLite.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
    }
    
    string TagLite.FilterKey
    {
        // Each getter returns the cached value through Read with a selector over this proxy.
        // Nothing is fetched remotely, so the value is whatever the last Populate left.
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_filterkey); }
    }
    
    string TagLite.SortKey
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_sortkey); }
    }
    
    string TagLite.Name
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_name); }
    }
    
    Profile TagLite.Profile
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_profile); }
    }
    
    string TagLite.Type
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_type); }
    }
    
    string TagLite.Subtype
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_subtype); }
    }
    
    bool TagLite.IsReadOnly
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isreadonly); }
    }
    
    bool TagLite.IsDeletable
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isdeletable); }
    }
    
    bool TagLite.IsAvailable
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isavailable); }
    }
    
    System.DateTime TagLite.CreatedTime
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_createdtime); }
    }
    
    System.DateTime TagLite.ModifiedTime
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_modifiedtime); }
    }
    
    Zalsabex.Broker.Api.DataList<TagLite> TagLite.Tags
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_tags); }
    }
    
    System.Sooid TagBase.TagId
    {
        // The inherited TagBase properties are served the same way, from the fields that local ids
        // 13 and 14 fill.
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_tagid); }
    }
    
    Broker TagBase.Broker
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_broker); }
    }
}
