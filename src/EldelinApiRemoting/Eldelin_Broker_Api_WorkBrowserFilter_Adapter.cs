/*
 * Converts a WorkBrowserFilter to and from the remoting layer's tagged binary form. The filter
 * holds a text filter and four require/exclude flags. It also holds three groups (periods, forms,
 * instrumentations), each made of a CriteriaMode and a pair of require/exclude string lists.
 * Serialize writes an id and value for every property away from its default, then a 0 terminator.
 * Populate reads id/value pairs until that 0, resolves each id through the props table, and skips
 * ids it does not handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

using Base;


public class Eldelin_Broker_Api_WorkBrowserFilter_Adapter:ITypeAdapter
{
    IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkBrowserFilter_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// oid is ignored, and each call returns a new filter for Populate to fill. Any property absent
    /// from the buffer keeps the value the constructor gave it.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.WorkBrowserFilter();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.WorkBrowserFilter _obj = (Zalsabex.Broker.Api.WorkBrowserFilter)obj;

        int pid;
        // The wire id indexes props and the switch uses that entry's LocalId, so a sender with a
        // different id order still lands on the right fields. A 0 id ends the filter.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1:
                _obj.TextFilter = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                _obj.RequireInLibrary = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 3:
                _obj.ExcludeInLibrary = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 4:
                _obj.RequireIsFavorite = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 5:
                _obj.ExcludeIsFavorite = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 6:
                // The integer is cast without a range check, so a value with no named CriteriaMode
                // member is kept as is.
                _obj.PeriodsMode = (Zalsabex.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger(r,ref pos);
                break;
            case 7:
                {
                    // Each list is read as two integers, the one matching Serialize's length
                    // prefix and then the element count, followed by that many strings. The same
                    // layout repeats for cases 8, 10, 11, 13 and 14.
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_8 = RemotingUtils.ReadInteger(r,ref pos);
                    // A list received on the wire replaces any existing list rather than appending
                    // to it.
                    _obj.RequirePeriods = new List<string>(InitialCapacity(n_8, r, pos));
                    for (int i=0; i<n_8; i++)
                    {
                        string v_9 = RemotingUtils.ReadString(r,ref pos);
                        _obj.RequirePeriods.Add(v_9);
                    }
                }
                break;
            case 8:
                {
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_10 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.ExcludePeriods = new List<string>(InitialCapacity(n_10, r, pos));
                    for (int i=0; i<n_10; i++)
                    {
                        string v_11 = RemotingUtils.ReadString(r,ref pos);
                        _obj.ExcludePeriods.Add(v_11);
                    }
                }
                break;
            case 9:
                // Same unchecked cast as PeriodsMode.
                _obj.FormsMode = (Zalsabex.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger(r,ref pos);
                break;
            case 10:
                {
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_12 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.RequireForms = new List<string>(InitialCapacity(n_12, r, pos));
                    for (int i=0; i<n_12; i++)
                    {
                        string v_13 = RemotingUtils.ReadString(r,ref pos);
                        _obj.RequireForms.Add(v_13);
                    }
                }
                break;
            case 11:
                {
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_14 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.ExcludeForms = new List<string>(InitialCapacity(n_14, r, pos));
                    for (int i=0; i<n_14; i++)
                    {
                        string v_15 = RemotingUtils.ReadString(r,ref pos);
                        _obj.ExcludeForms.Add(v_15);
                    }
                }
                break;
            case 12:
                _obj.InstrumentationsMode = (Zalsabex.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger(r,ref pos);
                break;
            case 13:
                {
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_16 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.RequireInstrumentations = new List<string>(InitialCapacity(n_16, r, pos));
                    for (int i=0; i<n_16; i++)
                    {
                        string v_17 = RemotingUtils.ReadString(r,ref pos);
                        _obj.RequireInstrumentations.Add(v_17);
                    }
                }
                break;
            case 14:
                {
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_18 = RemotingUtils.ReadInteger(r,ref pos);
                    _obj.ExcludeInstrumentations = new List<string>(InitialCapacity(n_18, r, pos));
                    for (int i=0; i<n_18; i++)
                    {
                        string v_19 = RemotingUtils.ReadString(r,ref pos);
                        _obj.ExcludeInstrumentations.Add(v_19);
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
    /// Clamps a count read from the buffer to the bytes still unread and to zero before it is used
    /// as a capacity. Count 500 with r.Length 120 and pos 100 gives 20, and count -1 gives 0. The
    /// loop still reads the full count, so the list grows past this if needed.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.WorkBrowserFilter _obj = (Zalsabex.Broker.Api.WorkBrowserFilter)obj;

        // Each property is written only when it differs from its default, so an omitted property
        // keeps whatever value the receiving object already had.
        if (_obj.TextFilter != null)
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteString(_obj.TextFilter,stream);
        }
        // Flags are written only when true; a false flag produces no bytes at all.
        if (_obj.RequireInLibrary)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteBoolean(_obj.RequireInLibrary,stream);
        }
        if (_obj.ExcludeInLibrary)
        {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteBoolean(_obj.ExcludeInLibrary,stream);
        }
        if (_obj.RequireIsFavorite)
        {
            RemotingUtils.WriteFlexInt(4,stream);
            RemotingUtils.WriteBoolean(_obj.RequireIsFavorite,stream);
        }
        if (_obj.ExcludeIsFavorite)
        {
            RemotingUtils.WriteFlexInt(5,stream);
            RemotingUtils.WriteBoolean(_obj.ExcludeIsFavorite,stream);
        }
        // A mode whose integer value is 0 is omitted, matching the default an enum field starts
        // with.
        if (_obj.PeriodsMode != 0)
        {
            RemotingUtils.WriteFlexInt(6,stream);
            RemotingUtils.WriteInteger((int)_obj.PeriodsMode,stream);
        }
        // A null list is omitted, while an empty list is still written with count 0, so Populate
        // can tell null from empty.
        if (_obj.RequirePeriods != null)
        {
            RemotingUtils.WriteFlexInt(7,stream);
            // BeginLengthPrefix returns a marker that EndLengthPrefix takes back after the count
            // and strings are written, so the two calls must stay paired around each list.
            int b_20 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.RequirePeriods.Count,stream);
            foreach (string i_21 in _obj.RequirePeriods)
            {
                RemotingUtils.WriteString(i_21,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_20);
        }
        if (_obj.ExcludePeriods != null)
        {
            RemotingUtils.WriteFlexInt(8,stream);
            int b_22 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.ExcludePeriods.Count,stream);
            foreach (string i_23 in _obj.ExcludePeriods)
            {
                RemotingUtils.WriteString(i_23,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_22);
        }
        if (_obj.FormsMode != 0)
        {
            RemotingUtils.WriteFlexInt(9,stream);
            RemotingUtils.WriteInteger((int)_obj.FormsMode,stream);
        }
        if (_obj.RequireForms != null)
        {
            RemotingUtils.WriteFlexInt(10,stream);
            int b_24 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.RequireForms.Count,stream);
            foreach (string i_25 in _obj.RequireForms)
            {
                RemotingUtils.WriteString(i_25,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_24);
        }
        if (_obj.ExcludeForms != null)
        {
            RemotingUtils.WriteFlexInt(11,stream);
            int b_26 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.ExcludeForms.Count,stream);
            foreach (string i_27 in _obj.ExcludeForms)
            {
                RemotingUtils.WriteString(i_27,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_26);
        }
        // Same id order and rules as the periods and forms groups: the mode first when nonzero,
        // then each non-null list.
        if (_obj.InstrumentationsMode != 0)
        {
            RemotingUtils.WriteFlexInt(12,stream);
            RemotingUtils.WriteInteger((int)_obj.InstrumentationsMode,stream);
        }
        if (_obj.RequireInstrumentations != null)
        {
            RemotingUtils.WriteFlexInt(13,stream);
            int b_28 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.RequireInstrumentations.Count,stream);
            foreach (string i_29 in _obj.RequireInstrumentations)
            {
                RemotingUtils.WriteString(i_29,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_28);
        }
        if (_obj.ExcludeInstrumentations != null)
        {
            RemotingUtils.WriteFlexInt(14,stream);
            int b_30 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.ExcludeInstrumentations.Count,stream);
            foreach (string i_31 in _obj.ExcludeInstrumentations)
            {
                RemotingUtils.WriteString(i_31,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_30);
        }
        // The 0 terminator ends Populate's loop; without it the reader would go on to read the
        // following bytes as property ids.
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

    /// <summary>
    /// The callback is invoked before Call returns, reporting NotSupported for any method id.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // no methods to call

        cb_result(Status.NotSupported);
    }
}
