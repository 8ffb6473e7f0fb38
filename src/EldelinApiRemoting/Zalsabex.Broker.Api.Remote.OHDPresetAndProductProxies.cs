/*
 * Keeps client-side copies of two remote objects, a preset and a product, whose values arrive as
 * encoded byte buffers. Each proxy holds its remoting context and object id, and caches property
 * values in private fields that start out null. Populate fills those fields from a buffer by
 * reading tagged values until it reaches a zero tag. Each getter reads its field through the
 * shared-object base's Read. On later updates both proxies first call WriteBarrier and then clear
 * their fields, but only the preset proxy raises a Changed event.
 */
using System;
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
/// <summary>
/// Implements OHDPreset from pushed data: _cx and _oid identify the remote object, and the nine
/// backing fields hold its property values. All nine stay null until Populate writes them.
/// </summary>
public class Eldelin_Broker_Api_OHDPreset_Proxy : SharedObject<Eldelin_Broker_Api_OHDPreset_Proxy,Zalsabex.Broker.RemotingThread>,IReferenceTypeProxy,OHDPreset {
    readonly IRemotingContext _cx;
    readonly long _oid;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_presettype;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_presetid;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_author;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_link;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_details;
    private  string _backing__Eldelin_Broker_Api_OHDPreset_productid;
    private OHDProduct _backing__Eldelin_Broker_Api_OHDPreset_product;
    private ConvolutionItem _backing__Eldelin_Broker_Api_OHDPreset_convolution;
    private ParametricEqualizerItem _backing__Eldelin_Broker_Api_OHDPreset_parametricequalizer;
    /// <summary>
    /// Only records the context and id; no property values are loaded here, so every getter returns
    /// null until the first Populate.
    /// </summary>
    internal Eldelin_Broker_Api_OHDPreset_Proxy(IRemotingContext cx,long oid) {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// MemberwiseClone is a shallow copy, so the copy shares the same referenced objects (product,
    /// convolution, equalizer) with the original rather than duplicating them.
    /// </summary>
    protected override Eldelin_Broker_Api_OHDPreset_Proxy Copy() {
        var copy = (Eldelin_Broker_Api_OHDPreset_Proxy)MemberwiseClone();
        return copy;
    }
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    Int64 IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    /// <summary>
    /// Clears every cached value, so a property left out of a later update reads null afterwards
    /// instead of keeping its old value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_OHDPreset_presettype = null;
        _backing__Eldelin_Broker_Api_OHDPreset_presetid = null;
        _backing__Eldelin_Broker_Api_OHDPreset_author = null;
        _backing__Eldelin_Broker_Api_OHDPreset_link = null;
        _backing__Eldelin_Broker_Api_OHDPreset_details = null;
        _backing__Eldelin_Broker_Api_OHDPreset_productid = null;
        _backing__Eldelin_Broker_Api_OHDPreset_product = null;
        _backing__Eldelin_Broker_Api_OHDPreset_convolution = null;
        _backing__Eldelin_Broker_Api_OHDPreset_parametricequalizer = null;
    }
    /// <summary>
    /// Reads (tag, value) pairs from r starting at pos and leaves pos just past the terminating
    /// zero tag. The tag indexes props, and that mapping's LocalId, not the tag itself, chooses the
    /// field. For example, tag 4 whose mapping has LocalId 2 stores the next string in presetid.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref Int32 pos) {
        // For updates, the WriteBarrier call and Reset come before any field is written. Fields
        // missing from this message therefore end up null. On the initial fill, fields untouched
        // by the message keep their starting null.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // A zero tag ends the message, so props[0] is never read.
        while((id = RemotingUtils.ReadFlexInt(r,ref pos)) != 0) {
            // A tag at or past props.Length throws IndexOutOfRangeException and leaves pos in the
            // middle of the message.
            var p = props[id];
            switch (p.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_OHDPreset_presettype = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_OHDPreset_presetid = RemotingUtils.ReadString(r,ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_OHDPreset_author = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_OHDPreset_link = RemotingUtils.ReadString(r,ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_OHDPreset_details = RemotingUtils.ReadString(r,ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_OHDPreset_productid = RemotingUtils.ReadString(r,ref pos);
                break;
            case 7:
                // Object-valued fields are resolved by the context from the buffer and cast. A
                // value of another type throws InvalidCastException.
                _backing__Eldelin_Broker_Api_OHDPreset_product = (OHDProduct)_cx.GetObject(r,ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_OHDPreset_convolution = (ConvolutionItem)_cx.GetObject(r,ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_OHDPreset_parametricequalizer = (ParametricEqualizerItem)_cx.GetObject(r,ref pos);
                break;
            // For a LocalId this proxy does not know, the mapping's Skip moves pos past the value,
            // which keeps the following pairs aligned.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        // Changed fires only after every field has been read, and never on the initial fill.
        // Handlers receive this proxy.
        if (!initial) {
            FireEvent (Eldelin_Broker_Api_OHDPreset_ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// No event ids are handled, so any event notification for this object throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(Int32 eid,byte[] r,ref Int32 pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Subscriptions are stored through the base class under the static event key below, not in a
    /// local delegate field.
    /// </summary>
    event Action<OHDPreset> OHDPreset.Changed {
        add {
            AddHandler(Eldelin_Broker_Api_OHDPreset_ChangedEvent,value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_OHDPreset_ChangedEvent,value);
        }
    }
    /// <summary>
    /// Each getter goes through Read with a lambda over the proxy rather than returning the field
    /// directly.
    /// </summary>
    String OHDPreset.PresetType { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_presettype); } }
    String OHDPreset.PresetId { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_presetid); } }
    String OHDPreset.Author { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_author); } }
    String OHDPreset.Link { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_link); } }
    String OHDPreset.Details { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_details); } }
    String OHDPreset.ProductId { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_productid); } }
    OHDProduct OHDPreset.Product { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_product); } }
    ConvolutionItem OHDPreset.Convolution { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_convolution); } }
    ParametricEqualizerItem OHDPreset.ParametricEqualizer { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDPreset_parametricequalizer); } }
    /// <summary>
    /// One key object shared by every preset proxy; add, remove and FireEvent all use it.
    /// </summary>
    static Event<Action<OHDPreset>> Eldelin_Broker_Api_OHDPreset_ChangedEvent = new Event<Action<OHDPreset>>();
}
/// <summary>
/// Same pattern for OHDProduct, with ten cached fields. Its Populate raises no event, and this
/// proxy exposes no Changed event.
/// </summary>
public class Eldelin_Broker_Api_OHDProduct_Proxy : SharedObject<Eldelin_Broker_Api_OHDProduct_Proxy,Zalsabex.Broker.RemotingThread>,IReferenceTypeProxy,OHDProduct {
    readonly IRemotingContext _cx;
    readonly long _oid;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_productid;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_name;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_blurb;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_type;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_subtype;
    private  string _backing__Eldelin_Broker_Api_OHDProduct_vendorid;
    /// <summary>
    /// Both line-art images, the vendor and the preset list are remote objects resolved through the
    /// context, not inline strings.
    /// </summary>
    private Image _backing__Eldelin_Broker_Api_OHDProduct_lineartsvg;
    private Image _backing__Eldelin_Broker_Api_OHDProduct_lineartpng;
    private OHDVendor _backing__Eldelin_Broker_Api_OHDProduct_vendor;
    private  DataList<OHDPreset> _backing__Eldelin_Broker_Api_OHDProduct_presets;
    internal Eldelin_Broker_Api_OHDProduct_Proxy(IRemotingContext cx,long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_OHDProduct_Proxy Copy() {
        var copy = (Eldelin_Broker_Api_OHDProduct_Proxy)MemberwiseClone();
        return copy;
    }
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    Int64 IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    /// <summary>
    /// Nulls all ten fields so an update without a property leaves that property null.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_OHDProduct_productid = null;
        _backing__Eldelin_Broker_Api_OHDProduct_name = null;
        _backing__Eldelin_Broker_Api_OHDProduct_blurb = null;
        _backing__Eldelin_Broker_Api_OHDProduct_type = null;
        _backing__Eldelin_Broker_Api_OHDProduct_subtype = null;
        _backing__Eldelin_Broker_Api_OHDProduct_vendorid = null;
        _backing__Eldelin_Broker_Api_OHDProduct_lineartsvg = null;
        _backing__Eldelin_Broker_Api_OHDProduct_lineartpng = null;
        _backing__Eldelin_Broker_Api_OHDProduct_vendor = null;
        _backing__Eldelin_Broker_Api_OHDProduct_presets = null;
    }
    /// <summary>
    /// LocalIds 1–6 are strings and 7–10 are objects read through the context. Updates clear the
    /// fields first, just as in the preset proxy, but no change notification follows.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref Int32 pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        while((id = RemotingUtils.ReadFlexInt(r,ref pos)) != 0) {
            var p = props[id];
            switch (p.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_OHDProduct_productid = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_OHDProduct_name = RemotingUtils.ReadString(r,ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_OHDProduct_blurb = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_OHDProduct_type = RemotingUtils.ReadString(r,ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_OHDProduct_subtype = RemotingUtils.ReadString(r,ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_OHDProduct_vendorid = RemotingUtils.ReadString(r,ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_OHDProduct_lineartsvg = (Image)_cx.GetObject(r,ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_OHDProduct_lineartpng = (Image)_cx.GetObject(r,ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_OHDProduct_vendor = (OHDVendor)_cx.GetObject(r,ref pos);
                break;
            case 10:
                // The preset list refers back to preset proxies, so a product and its presets can
                // point to one another.
                _backing__Eldelin_Broker_Api_OHDProduct_presets = (DataList<OHDPreset>)_cx.GetObject(r,ref pos);
                break;
            // Unknown LocalIds are skipped through their mapping so later tags still line up.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    /// <summary>
    /// This proxy has no events, so every event id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(Int32 eid,byte[] r,ref Int32 pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// All ten getters read their cached fields through Read and return null for any property not
    /// yet populated or cleared by the last update.
    /// </summary>
    String OHDProduct.ProductId { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_productid); } }
    String OHDProduct.Name { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_name); } }
    String OHDProduct.Blurb { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_blurb); } }
    String OHDProduct.Type { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_type); } }
    String OHDProduct.SubType { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_subtype); } }
    String OHDProduct.VendorId { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_vendorid); } }
    Image OHDProduct.LineArtSvg { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_lineartsvg); } }
    Image OHDProduct.LineArtPng { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_lineartpng); } }
    OHDVendor OHDProduct.Vendor { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_vendor); } }
    DataList<OHDPreset> OHDProduct.Presets { get { return Read (p => p._backing__Eldelin_Broker_Api_OHDProduct_presets); } }
}
