/*
 * Converts a WorkBrowserSpec to and from the remoting layer's tagged binary form. Serialize writes
 * each non-default property as an id and value and closes with a 0. Populate reads pairs until
 * that 0, resolving ids through the props table and skipping those it does not handle. Its Filter
 * is a WorkBrowserFilter carried through the shared IRemotingContext, and LanguagePreferences is a
 * length-prefixed list of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

using Base;


public class Eldelin_Broker_Api_WorkBrowserSpec_Adapter:ITypeAdapter
{
    /// <summary>
    /// Context that carries the nested Filter in both directions.
    /// </summary>
    IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkBrowserSpec_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Ignores oid and returns a blank spec for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.WorkBrowserSpec();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.WorkBrowserSpec _obj = (Zalsabex.Broker.Api.WorkBrowserSpec)obj;

        int pid;
        // Wire ids index props, the case label is the entry's LocalId, and 0 ends the object.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1:
                _obj.Grouping = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                _obj.Ordering = RemotingUtils.ReadString(r,ref pos);
                break;
            case 3:
                _obj.CatalogNumberingSystem = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                _obj.OrderingIsAscending = RemotingUtils.ReadOptionalBoolean(r,ref pos);
                break;
            case 5:
                // GetObject reads the nested value; anything other than a WorkBrowserFilter fails
                // this cast.
                _obj.Filter = (Zalsabex.Broker.Api.WorkBrowserFilter)_cx.GetObject(r,ref pos);
                break;
            case 6:
                {
                    // The first integer corresponds to the length prefix, and the second is the
                    // count of strings that follow.
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_32 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.LanguagePreferences = new List<string>(InitialCapacity(n_32, r, pos));
                    for (int i=0; i<n_32; i++)
                    {
                        string v_33 = RemotingUtils.ReadString(r,ref pos);
                        _obj.LanguagePreferences.Add(v_33);
                    }
                }
                break;
            default:
                p.Skip(r,ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// Clamped capacity: count 8 with 3 bytes left reserves 3 slots. A negative count reserves
    /// none, and the loop reads nothing.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.WorkBrowserSpec _obj = (Zalsabex.Broker.Api.WorkBrowserSpec)obj;

        if (_obj.Grouping != null)
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteString(_obj.Grouping,stream);
        }
        if (_obj.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteString(_obj.Ordering,stream);
        }
        if (_obj.CatalogNumberingSystem != null)
        {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteString(_obj.CatalogNumberingSystem,stream);
        }
        // Written only when the nullable has a value, so null on the sender leaves the receiver's
        // value untouched.
        if (_obj.OrderingIsAscending.HasValue)
        {
            RemotingUtils.WriteFlexInt(4,stream);
            RemotingUtils.WriteOptionalBoolean(_obj.OrderingIsAscending,stream);
        }
        if (_obj.Filter != null)
        {
            RemotingUtils.WriteFlexInt(5,stream);
            _cx.PutObject(_obj.Filter,stream,false);
        }
        // Null is omitted, while an empty list is sent with count 0, so the two stay distinct.
        if (_obj.LanguagePreferences != null)
        {
            RemotingUtils.WriteFlexInt(6,stream);
            int b_34 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.LanguagePreferences.Count,stream);
            foreach (string i_35 in _obj.LanguagePreferences)
            {
                RemotingUtils.WriteString(i_35,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_34);
        }
        // Terminator ending the Populate loop.
        RemotingUtils.WriteFlexInt(0,stream);
    }

    public void Bind(object obj)
    {
        // no-op
    }

    public void Unbind(object obj)
    {
        // no-op
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // no methods to call

        cb_result(Status.NotSupported);
    }
}
