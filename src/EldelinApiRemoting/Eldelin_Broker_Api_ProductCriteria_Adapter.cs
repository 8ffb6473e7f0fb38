/*
 * Converts ProductCriteria values to and from the remoting property stream. Scalar and object
 * properties are written as id plus value, and referenced AudioDevice and Vendor objects are
 * handed to the shared remoting context. The two vendor lists are each written inside a length
 * prefix, as a count followed by every element. Populate reverses this, reading id/value pairs
 * until id 0. It validates list counts with ReadCount before allocating and skips properties whose
 * mapped local id it does not recognise.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using System.Collections.Generic;

public class Eldelin_Broker_Api_ProductCriteria_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_ProductCriteria_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new ProductCriteria(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        ProductCriteria t= (ProductCriteria)obj;

        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.AutodetectDevice= (AudioDevice)_cx.GetObject(r,ref pos); break;
            case 2: t.AutodetectBridgedDevice= (AudioDevice)_cx.GetObject(r,ref pos); break;
            case 3: t.TextFilter= RemotingUtils.ReadString(r,ref pos); break;
            case 4: {
                // The length prefix that Serialize writes comes before the count; reading it here
                // moves pos onto the count, since the elements are then decoded one by one.
                int sizeMarker= RemotingUtils.ReadInteger(r, ref pos);
                int count= ReadCount(r, ref pos);
                // A list that arrives with count 0 becomes an empty list, which stays distinct
                // from an absent property that leaves RequireVendors untouched.
                t.RequireVendors= new List<Vendor>(count);
                for (int i= 0; i<count; ++i) {
                    Vendor item= (Vendor)_cx.GetObject(r,ref pos);
                    t.RequireVendors.Add(item);
                }
                break;
            }
            case 5: {
                int sizeMarker= RemotingUtils.ReadInteger(r, ref pos);
                int count= ReadCount(r, ref pos);
                t.ExcludeVendors= new List<Vendor>(count);
                for (int i= 0; i<count; ++i) {
                    Vendor item= (Vendor)_cx.GetObject(r,ref pos);
                    t.ExcludeVendors.Add(item);
                }
                break;
            }
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        ProductCriteria t= (ProductCriteria)obj;

        if (t.AutodetectDevice != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(t.AutodetectDevice, stream, false);
        }
        if (t.AutodetectBridgedDevice != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(t.AutodetectBridgedDevice, stream, false);
        }
        if (t.TextFilter != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(t.TextFilter, stream);
        }
        if (t.RequireVendors != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            // BeginLengthPrefix returns a patch handle that EndLengthPrefix uses to fill in the
            // size once the count and elements are written, so the pair must enclose exactly this
            // list.
            int sizePatch= RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(t.RequireVendors.Count, stream);
            foreach (Vendor o in t.RequireVendors) {
                _cx.PutObject(o, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, sizePatch);
        }
        if (t.ExcludeVendors != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            int sizePatch= RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(t.ExcludeVendors.Count, stream);
            foreach (Vendor o in t.ExcludeVendors) {
                _cx.PutObject(o, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, sizePatch);
        }
        RemotingUtils.WriteFlexInt(0, stream);

    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }

    /// <summary>
    /// Reads an element count and rejects it if it is negative or larger than the bytes left after
    /// pos, treating every element as taking at least one byte, so a corrupt count cannot size a
    /// huge list. Example: with r.Length 20 and pos 12 after the read, a count of 9 exceeds 8 and
    /// throws InvalidDataException.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos) {
        int count= RemotingUtils.ReadInteger(r, ref pos);
        if (count < 0 || count > r.Length - pos) {
            throw new InvalidDataException("Invalid element count: " + count);
        }
        return count;
    }

    private readonly IRemotingContext _cx;
}
