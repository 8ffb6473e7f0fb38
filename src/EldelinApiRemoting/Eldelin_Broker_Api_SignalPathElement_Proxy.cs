using System;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

// Generated -- do not edit.
public class Eldelin_Broker_Api_OHDSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_OHDSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.OHDSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_OHDSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_OHDSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_OHDSignalPathElement_Proxy p = (Eldelin_Broker_Api_OHDSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private Zalsabex.Broker.Api.OHDPreset _backing__Eldelin_Broker_Api_OHDSignalPathElement_preset;
    private Zalsabex.Broker.Api.OHDVendor _backing__Eldelin_Broker_Api_OHDSignalPathElement_vendor;
    private Zalsabex.Broker.Api.OHDProduct _backing__Eldelin_Broker_Api_OHDSignalPathElement_product;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_OHDSignalPathElement_preset = null;
        _backing__Eldelin_Broker_Api_OHDSignalPathElement_vendor = null;
        _backing__Eldelin_Broker_Api_OHDSignalPathElement_product = null;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_OHDSignalPathElement_preset = (Zalsabex.Broker.Api.OHDPreset) _cx.GetObject(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_OHDSignalPathElement_vendor = (Zalsabex.Broker.Api.OHDVendor) _cx.GetObject(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_OHDSignalPathElement_product = (Zalsabex.Broker.Api.OHDProduct) _cx.GetObject(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    Zalsabex.Broker.Api.OHDPreset Zalsabex.Broker.Api.OHDSignalPathElement.Preset
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_OHDSignalPathElement_preset);
        }
    }

    Zalsabex.Broker.Api.OHDVendor Zalsabex.Broker.Api.OHDSignalPathElement.Vendor
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_OHDSignalPathElement_vendor);
        }
    }

    Zalsabex.Broker.Api.OHDProduct Zalsabex.Broker.Api.OHDSignalPathElement.Product
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_OHDSignalPathElement_product);
        }
    }

}

// Generated -- do not edit.
public class Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ParametricEQSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy p = (Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private Int32 _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_filtercount;
    private String _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_presetname;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_filtercount = 0;
        _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_presetname = null;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_filtercount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_presetname = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    Int32 Zalsabex.Broker.Api.ParametricEQSignalPathElement.FilterCount
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_filtercount);
        }
    }

    String Zalsabex.Broker.Api.ParametricEQSignalPathElement.PresetName
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_ParametricEQSignalPathElement_presetname);
        }
    }

}

// Generated -- do not edit.
public class Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ConvolutionSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy p = (Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private Int32 _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_pathcount;
    private Int32 _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_tapcount;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_pathcount = 0;
        _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_tapcount = 0;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_pathcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_tapcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    Int32 Zalsabex.Broker.Api.ConvolutionSignalPathElement.PathCount
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_pathcount);
        }
    }

    Int32 Zalsabex.Broker.Api.ConvolutionSignalPathElement.TapCount
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_ConvolutionSignalPathElement_tapcount);
        }
    }

}

// Generated -- do not edit.
public class Eldelin_Broker_Api_DitherSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DitherSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DitherSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_DitherSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_DitherSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_DitherSignalPathElement_Proxy p = (Eldelin_Broker_Api_DitherSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private Int32 _backing__Eldelin_Broker_Api_DitherSignalPathElement_significantbits;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_DitherSignalPathElement_significantbits = 0;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_DitherSignalPathElement_significantbits = RemotingUtils.ReadInteger(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    Int32 Zalsabex.Broker.Api.DitherSignalPathElement.SignificantBits
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_DitherSignalPathElement_significantbits);
        }
    }

}

// Generated -- do not edit.
public class Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.HQPlayerSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy p = (Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private String _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_filter;
    private String _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_shaper;
    private Int32? _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_rate;
    private String _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_mode;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_filter = null;
        _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_shaper = null;
        _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_rate = default(Int32?);
        _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_mode = null;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_filter = RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_shaper = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_rate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_mode = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    String Zalsabex.Broker.Api.HQPlayerSignalPathElement.Filter
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_filter);
        }
    }

    String Zalsabex.Broker.Api.HQPlayerSignalPathElement.Shaper
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_shaper);
        }
    }

    Int32? Zalsabex.Broker.Api.HQPlayerSignalPathElement.Rate
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_rate);
        }
    }

    String Zalsabex.Broker.Api.HQPlayerSignalPathElement.Mode
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HQPlayerSignalPathElement_mode);
        }
    }

}

// Generated -- do not edit.
public class Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.TelnorexAirSignalPathElement {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy(IRemotingContext cx, long oid) {
        _cx   = cx;
        _oid  = oid;
    }
    protected override Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy Copy() {
        Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy p = (Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy)MemberwiseClone();
        return p;
}
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    private String _backing__Eldelin_Broker_Api_TelnorexAirSignalPathElement_networkmode;
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_TelnorexAirSignalPathElement_networkmode = null;
    }
    internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier();
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping m = props[id];
            switch (m.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_TelnorexAirSignalPathElement_networkmode = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                m.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    String Zalsabex.Broker.Api.TelnorexAirSignalPathElement.NetworkMode
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_TelnorexAirSignalPathElement_networkmode);
        }
    }

}
