/*
 * Converts an AlbumBrowserSpec to and from the remoting layer's tagged binary form. Serialize
 * writes a property id and value for each property that differs from its default, then a 0
 * terminator. Populate reads id/value pairs until that 0, maps each wire id through the props
 * table to a local id, and skips ids it does not handle. The nested Filter passes through the
 * shared IRemotingContext in both directions, and LanguagePreferences travels as a
 * length-prefixed, counted list of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

using Base;


public class Eldelin_Broker_Api_AlbumBrowserSpec_Adapter:ITypeAdapter
{
    /// <summary>
    /// Remoting context used to write and read the nested Filter object.
    /// </summary>
    IRemotingContext _cx;

    public Eldelin_Broker_Api_AlbumBrowserSpec_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The object id is ignored, and each call yields a fresh spec. Populate then overwrites only
    /// the properties present in the buffer.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.AlbumBrowserSpec();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.AlbumBrowserSpec _obj = (Zalsabex.Broker.Api.AlbumBrowserSpec)obj;

        int pid;
        // The wire id indexes props, and the switch runs on that entry's LocalId, so the sender's
        // numbering need not match the case labels. A 0 id ends the object.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1:
                _obj.UiLanguage = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                _obj.DiscographyVersion = RemotingUtils.ReadInteger(r,ref pos);
                break;
            case 3:
                _obj.Grouping = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                _obj.Ordering = RemotingUtils.ReadString(r,ref pos);
                break;
            case 5:
                _obj.OrderingIsAscending = RemotingUtils.ReadOptionalBoolean(r,ref pos);
                break;
            case 6:
                // Delegates to the context; a nested object of any other type fails this cast with
                // InvalidCastException.
                _obj.Filter = (Zalsabex.Broker.Api.AlbumBrowserFilter)_cx.GetObject(r,ref pos);
                break;
            case 7:
                _obj.IncludeHidden = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 8:
                _obj.DisableEquivalenceBasedDuplicateHandling = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 9:
                {
                    // Two integers come before the strings: first the value tied to the length
                    // prefix that Serialize puts around the list, then the element count.
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_2 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.LanguagePreferences = new List<string>(InitialCapacity(n_2, r, pos));
                    for (int i=0; i<n_2; i++)
                    {
                        string v_3 = RemotingUtils.ReadString(r,ref pos);
                        _obj.LanguagePreferences.Add(v_3);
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
    /// Capacity is only a hint, clamped to the bytes left in the buffer and to zero. A count of
    /// 1,000,000 with 50 bytes left reserves 50 slots, and a negative count reserves none.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AlbumBrowserSpec _obj = (Zalsabex.Broker.Api.AlbumBrowserSpec)obj;

        // Fields equal to their default (null, 0, false, or no value) are left out, so the
        // receiver keeps its own value for them.
        if (_obj.UiLanguage != null)
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteString(_obj.UiLanguage,stream);
        }
        if (_obj.DiscographyVersion != 0)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteInteger(_obj.DiscographyVersion,stream);
        }
        if (_obj.Grouping != null)
        {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteString(_obj.Grouping,stream);
        }
        if (_obj.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(4,stream);
            RemotingUtils.WriteString(_obj.Ordering,stream);
        }
        if (_obj.OrderingIsAscending.HasValue)
        {
            RemotingUtils.WriteFlexInt(5,stream);
            RemotingUtils.WriteOptionalBoolean(_obj.OrderingIsAscending,stream);
        }
        if (_obj.Filter != null)
        {
            RemotingUtils.WriteFlexInt(6,stream);
            _cx.PutObject(_obj.Filter,stream,false);
        }
        if (_obj.IncludeHidden)
        {
            RemotingUtils.WriteFlexInt(7,stream);
            RemotingUtils.WriteBoolean(_obj.IncludeHidden,stream);
        }
        if (_obj.DisableEquivalenceBasedDuplicateHandling)
        {
            RemotingUtils.WriteFlexInt(8,stream);
            RemotingUtils.WriteBoolean(_obj.DisableEquivalenceBasedDuplicateHandling,stream);
        }
        // A null list is omitted, while an empty one is written with count 0, so null and empty
        // stay distinct after a round trip.
        if (_obj.LanguagePreferences != null)
        {
            RemotingUtils.WriteFlexInt(9,stream);
            int b_4 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.LanguagePreferences.Count,stream);
            foreach (string i_5 in _obj.LanguagePreferences)
            {
                RemotingUtils.WriteString(i_5,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_4);
        }
        // Terminator that stops the read loop in Populate.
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
