/*
 * Converts EditOptionalRefInfo<Lyrics> values to and from the remoting byte format. Populate reads
 * pairs of property id and value until it meets id 0, translating each id through props to a local
 * number from 1 to 11. Serialize writes those local numbers directly. Only non-default values are
 * written: references when non-null, plain booleans when true, and the optional PreferLocalValue
 * when it has a value. A reader that starts from a newly created object therefore ends with the
 * same values. Calls are answered with NotSupported through the callback rather than an exception.
 */
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Lyrics___Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Lyrics___Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The object id is ignored. Each call returns a new, empty plain value object rather than a
    /// proxy.
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Lyrics>();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Lyrics> target = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Lyrics>)obj;
        // Fields absent from the stream are left untouched, so a non-initial update does not clear
        // earlier values. The initial flag is not consulted.
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping mapping = props[id];
            switch (mapping.LocalId) {
                case 1: {
                    target.LocalValue = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 2: {
                    target.MetadataValue = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 3: {
                    target.BaseValue = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 4: {
                    target.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 5: {
                    target.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 6: {
                    // PreferLocalValue is three-state, so it uses the optional reader, unlike the
                    // plain booleans in ids 4, 5 and 9 to 11.
                    target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 7: {
                    target.EditValue = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 8: {
                    target.Value = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                case 9: {
                    target.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 10: {
                    target.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 11: {
                    target.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                // An id whose local number is not recognised is skipped using its mapping, which
                // leaves pos at the start of the next id.
                default: {
                    mapping.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Lyrics> target = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Lyrics>)obj;
        if (target.LocalValue != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.LocalValue, stream, false);
        }
        if (target.MetadataValue != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(target.MetadataValue, stream, false);
        }
        if (target.BaseValue != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(target.BaseValue, stream, false);
        }
        // A false flag is not written at all, so the reader relies on the field's existing value.
        if (target.ClearBaseValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(target.ClearBaseValue, stream);
        }
        if (target.BasePreferLocalValue) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(target.BasePreferLocalValue, stream);
        }
        if (target.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(target.PreferLocalValue, stream);
        }
        if (target.EditValue != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(target.EditValue, stream, false);
        }
        if (target.Value != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(target.Value, stream, false);
        }
        if (target.HasLocalLayer) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(target.HasLocalLayer, stream);
        }
        if (target.HasMetadataLayer) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(target.HasMetadataLayer, stream);
        }
        if (target.HasEditLayer) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(target.HasEditLayer, stream);
        }
        // For example, a value with only Value set and HasEditLayer true is written as 8, the
        // Lyrics object, 11, true, and then the 0 terminator.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
