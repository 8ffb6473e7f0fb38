/*
 * Client-side proxies for three remote broker objects: a product, a vendor and a device database.
 * Each proxy holds a remoting context and an object id. Populate decodes property values from a
 * byte buffer, and the interface getters return them through the Read helper inherited from
 * SharedObject. Remote event notifications come in through NotifyEvent, and only the device
 * database proxy handles one, raising ProductChanged. That proxy's GetVendors and GetProducts
 * serialize the criteria, call a numbered remote method and post the decoded reply back to the
 * caller's context.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using System;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api {

#pragma warning disable 219

//----------------------------------------------------------------------
// class Product
//----------------------------------------------------------------------

public class Eldelin_Broker_Api_Product_Proxy :
    SharedObject<Eldelin_Broker_Api_Product_Proxy,
    RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Product
{
    /// <summary>
    /// Remoting context used to decode object-valued properties. Together with _oid, it identifies
    /// this proxy to the remoting layer through IReferenceTypeProxy.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Remote object id, returned through IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Cached property values, written only by Populate and Reset. Local ids 1 to 8 in Populate's
    /// switch fill these fields in declaration order.
    /// </summary>
    private Zalsabex.Broker.Api.Vendor _backing__Eldelin_Broker_Api_Product_vendor;
    private string _backing__Eldelin_Broker_Api_Product_friendlyname;
    private string _backing__Eldelin_Broker_Api_Product_modelname;
    private bool _backing__Eldelin_Broker_Api_Product_isroonready;
    private bool _backing__Eldelin_Broker_Api_Product_isroontested;
    private string _backing__Eldelin_Broker_Api_Product_manualurl;
    private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Product_lineartimage;
    private string _backing__Eldelin_Broker_Api_Product_lineartimagefilename;
    internal Eldelin_Broker_Api_Product_Proxy(
        Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy. The clone shares the context, the object id and the
    /// same referenced Vendor and Image objects; only the field slots themselves are duplicated.
    /// </summary>
    protected override Eldelin_Broker_Api_Product_Proxy Copy()
    {
        Eldelin_Broker_Api_Product_Proxy c =
            (Eldelin_Broker_Api_Product_Proxy) MemberwiseClone();
        return c;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Runs before a refresh so that a property left out of the update reads as null or false
    /// instead of keeping its previous value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Product_vendor = null;
        _backing__Eldelin_Broker_Api_Product_friendlyname = null;
        _backing__Eldelin_Broker_Api_Product_modelname = null;
        _backing__Eldelin_Broker_Api_Product_isroonready = false;
        _backing__Eldelin_Broker_Api_Product_isroontested = false;
        _backing__Eldelin_Broker_Api_Product_manualurl = null;
        _backing__Eldelin_Broker_Api_Product_lineartimage = null;
        _backing__Eldelin_Broker_Api_Product_lineartimagefilename = null;

    }

    /// <summary>
    /// props maps wire property ids to local ids. The cursor pos advances past every value consumed
    /// and past the closing zero id.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On a refresh, WriteBarrier(false) runs before any field is cleared. An initial populate
        // skips both calls and writes straight into the freshly constructed fields.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // Each entry is a flex-int wire id followed by its value, and a zero id ends the list. For
        // example, wire ids 2, 5, 0 with props[2].LocalId = 3 and props[5].LocalId = 4 read a
        // string into the model name and then a boolean, and then stop.
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes props directly, so props needs an entry at every id the sender
            // emits. The mapped LocalId, not the wire id, selects the field.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId) {
            case    1:
                // Object-valued properties are decoded by the context and cast to the interface
                // type.
                _backing__Eldelin_Broker_Api_Product_vendor = (Zalsabex.Broker.Api.Vendor) _cx.GetObject(r, ref pos);
                break;
            case    2:
                _backing__Eldelin_Broker_Api_Product_friendlyname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    3:
                _backing__Eldelin_Broker_Api_Product_modelname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    4:
                _backing__Eldelin_Broker_Api_Product_isroonready = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case    5:
                _backing__Eldelin_Broker_Api_Product_isroontested = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case    6:
                _backing__Eldelin_Broker_Api_Product_manualurl = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    7:
                _backing__Eldelin_Broker_Api_Product_lineartimage = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
                break;
            case    8:
                _backing__Eldelin_Broker_Api_Product_lineartimagefilename = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                // A value whose local id has no case here is discarded. Skip still advances pos
                // past it, so the next id is read at the correct offset.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

	/// <summary>
	/// No event ids are handled for a product, so every notification throws MissingEventException
	/// with the id in its message.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {

        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException(
                "unknown event id: " + eid.ToString());
        }
    }

    /// <summary>
    /// Each getter passes a lambda over its backing field to the inherited Read helper and returns
    /// that value. No remote call is made.
    /// </summary>
    Zalsabex.Broker.Api.Vendor Product.Vendor
    {
        get
        {
            Zalsabex.Broker.Api.Vendor ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_vendor);
            return ret_result;
        }
    }

    string Product.FriendlyName
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_friendlyname);
            return ret_result;
        }
    }

    string Product.ModelName
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_modelname);
            return ret_result;
        }
    }

    /// <summary>
    /// Backed by the field filled for local id 4.
    /// </summary>
    bool Product.IsZalsabexReady
    {
        get
        {
            bool ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_isroonready);
            return ret_result;
        }
    }

    /// <summary>
    /// Backed by the field filled for local id 5.
    /// </summary>
    bool Product.IsZalsabexTested
    {
        get
        {
            bool ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_isroontested);
            return ret_result;
        }
    }

    string Product.ManualUrl
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_manualurl);
            return ret_result;
        }
    }

    Zalsabex.Broker.Api.Image Product.LineArtImage
    {
        get
        {
            Zalsabex.Broker.Api.Image ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_lineartimage);
            return ret_result;
        }
    }

    string Product.LineArtImageFileName
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Product_lineartimagefilename);
            return ret_result;
        }
    }
}

//----------------------------------------------------------------------
// class Vendor
//----------------------------------------------------------------------

public class Eldelin_Broker_Api_Vendor_Proxy :
    SharedObject<Eldelin_Broker_Api_Vendor_Proxy,
    RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Vendor
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Local ids 1 to 4 in Populate fill the name, friendly name, website URL and image, in that
    /// order.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_Vendor_name;
    private string _backing__Eldelin_Broker_Api_Vendor_friendlyname;
    private string _backing__Eldelin_Broker_Api_Vendor_websiteurl;
    private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Vendor_image;
    internal Eldelin_Broker_Api_Vendor_Proxy(
        Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow copy: the clone shares the context, the object id and the cached Image reference.
    /// </summary>
    protected override Eldelin_Broker_Api_Vendor_Proxy Copy()
    {
        Eldelin_Broker_Api_Vendor_Proxy c =
            (Eldelin_Broker_Api_Vendor_Proxy) MemberwiseClone();
        return c;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Clears all four cached values before a refresh, so properties missing from the update come
    /// back as null.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Vendor_name = null;
        _backing__Eldelin_Broker_Api_Vendor_friendlyname = null;
        _backing__Eldelin_Broker_Api_Vendor_websiteurl = null;
        _backing__Eldelin_Broker_Api_Vendor_image = null;

    }

    /// <summary>
    /// Uses the same decoding as the product proxy: the wire id is mapped through props, values
    /// with known local ids are stored, and all others are skipped until a zero id.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId) {
            case    1:
                _backing__Eldelin_Broker_Api_Vendor_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    2:
                _backing__Eldelin_Broker_Api_Vendor_friendlyname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    3:
                _backing__Eldelin_Broker_Api_Vendor_websiteurl = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case    4:
                // The image is decoded as an object reference through the context, not read as a
                // string.
                _backing__Eldelin_Broker_Api_Vendor_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

	/// <summary>
	/// Vendors define no events, so every id throws.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {

        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException(
                "unknown event id: " + eid.ToString());
        }
    }

    /// <summary>
    /// These getters return cached values only, filled by the latest Populate.
    /// </summary>
    string Vendor.Name
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Vendor_name);
            return ret_result;
        }
    }

    string Vendor.FriendlyName
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Vendor_friendlyname);
            return ret_result;
        }
    }

    string Vendor.WebsiteUrl
    {
        get
        {
            string ret_result = Read(self => self._backing__Eldelin_Broker_Api_Vendor_websiteurl);
            return ret_result;
        }
    }

    Zalsabex.Broker.Api.Image Vendor.Image
    {
        get
        {
            Zalsabex.Broker.Api.Image ret_result = Read(self => self._backing__Eldelin_Broker_Api_Vendor_image);
            return ret_result;
        }
    }
}

//----------------------------------------------------------------------
// class DeviceDb
//----------------------------------------------------------------------

public class Eldelin_Broker_Api_DeviceDb_Proxy :
    SharedObject<Eldelin_Broker_Api_DeviceDb_Proxy,
    RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, DeviceDb
{
    /// <summary>
    /// This proxy caches no properties, so these two fields are its only state.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_DeviceDb_Proxy(
        Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DeviceDb_Proxy Copy()
    {
        Eldelin_Broker_Api_DeviceDb_Proxy c =
            (Eldelin_Broker_Api_DeviceDb_Proxy) MemberwiseClone();
        return c;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Left empty because nothing is cached. Populate still calls it on a refresh, the same way as
    /// the other proxies.
    /// </summary>
    internal void Reset()
    {
    }

    /// <summary>
    /// Every value is skipped, because the switch has only a default case. The loop still has to
    /// walk to the zero id so that pos ends just after this object's data.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId) {
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        // Event 36 carries one serialized Product. It is decoded once and passed to each
        // ProductChanged handler, with this proxy as the DeviceDb argument.
        case 36: {
                Zalsabex.Broker.Api.Product arg_arg2 = (Zalsabex.Broker.Api.Product) _cx.GetObject(r, ref pos);
                FireEvent(Eldelin_Broker_Api_DeviceDb_ProductChangedEvent, h =>
                    h(this, arg_arg2));
            }
            break;

        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException(
                "unknown event id: " + eid.ToString());
        }
    }

/// <summary>
/// A single static Event object shared by every DeviceDb proxy. It is handed to AddHandler,
/// RemoveHandler and FireEvent.
/// </summary>
private static Event<Action<Zalsabex.Broker.Api.DeviceDb, Zalsabex.Broker.Api.Product>> Eldelin_Broker_Api_DeviceDb_ProductChangedEvent = new Event<Action<Zalsabex.Broker.Api.DeviceDb, Zalsabex.Broker.Api.Product>>();

    event Action<Zalsabex.Broker.Api.DeviceDb, Zalsabex.Broker.Api.Product> DeviceDb.ProductChanged
    {
        add { AddHandler(Eldelin_Broker_Api_DeviceDb_ProductChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_DeviceDb_ProductChangedEvent, value); }
    }

    /// <summary>
    /// Post runs the request with a client context, clientcx. The criteria are serialized into a
    /// memory stream and sent as method 106 on this object id. The reply handler later decodes the
    /// result and posts the callback to clientcx. A null callback still sends the request, but its
    /// result is dropped.
    /// </summary>
    void DeviceDb.GetVendors(
        VendorCriteria criteria, Base.ResultCallback<DataList<Zalsabex.Broker.Api.Vendor>> cb_result)
    {
        Post(clientcx => {
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, outStream, false);
                // ToArray copies the serialized bytes before the using block disposes the stream,
                // so the pending call does not depend on the stream.
                _cx.CallMethod(_oid, 106, outStream.ToArray(), result => {
                    if (result.IsSuccess) {
                        // Decoding starts at offset 0 of the reply buffer; the reply holds only
                        // the returned list.
                        int pos = 0;
                        byte[] inBuf = result.Value;
                        DataList<Zalsabex.Broker.Api.Vendor> ret;
                        ret = (DataList<Zalsabex.Broker.Api.Vendor>) _cx.GetObject(inBuf, ref pos);
                        // The callback is queued on clientcx instead of being invoked directly in
                        // the reply handler.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<DataList<Zalsabex.Broker.Api.Vendor>>(ret)));
                    } else {
                        // On failure, nothing is decoded. The failed result itself is wrapped in a
                        // new Result of the list type and posted the same way.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<DataList<Zalsabex.Broker.Api.Vendor>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Follows the same path as GetVendors, but uses ProductCriteria and remote method 107.
    /// </summary>
    void DeviceDb.GetProducts(
        ProductCriteria criteria, Base.ResultCallback<DataList<Zalsabex.Broker.Api.Product>> cb_result)
    {
        Post(clientcx => {
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, outStream, false);
                _cx.CallMethod(_oid, 107, outStream.ToArray(), result => {
                    if (result.IsSuccess) {
                        int pos = 0;
                        byte[] inBuf = result.Value;
                        DataList<Zalsabex.Broker.Api.Product> ret;
                        // The reply is cast to a DataList of products. A reply of another type
                        // throws here, inside the reply handler, and the callback is not posted.
                        ret = (DataList<Zalsabex.Broker.Api.Product>) _cx.GetObject(inBuf, ref pos);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<DataList<Zalsabex.Broker.Api.Product>>(ret)));
                    } else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<DataList<Zalsabex.Broker.Api.Product>>(result)));
                    }
                });
            }
        });
    }
}
}
