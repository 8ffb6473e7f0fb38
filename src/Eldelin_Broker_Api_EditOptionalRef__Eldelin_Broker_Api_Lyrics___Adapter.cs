/*
 * Converts EditOptionalRef<Lyrics> edit requests to and from the remoting format. It uses its own
 * local ids 1 to 5, which differ from those of EditOptionalRefInfo. Populate reads id-value pairs
 * up to a 0 id, mapping each id through props. Serialize writes only the values that are set and
 * then a 0. Method calls get NotSupported.
 */
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Lyrics___Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Lyrics___Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Lyrics>();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Lyrics> target = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Lyrics>)obj;
        int id;
        // Absent fields keep their current values. Unknown ids are skipped through their mapping
        // so that later fields are read from the right position.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping mapping = props[id];
            switch (mapping.LocalId) {
                case 1: {
                    // ClearBaseValue here is an optional boolean, whereas ClearEdits and
                    // ClearPreferLocalValue are plain booleans.
                    target.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 2: {
                    target.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 3: {
                    target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 4: {
                    target.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 5: {
                    target.EditValue = (Zalsabex.Broker.Api.Lyrics)_cx.GetObject(r, ref pos);
                    break;
                }
                default: {
                    mapping.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Lyrics> target = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Lyrics>)obj;
        // An unset ClearBaseValue or PreferLocalValue is omitted. This lets the reader tell no
        // request apart from an explicit false.
        if (target.ClearBaseValue.HasValue) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(target.ClearBaseValue, stream);
        }
        // Plain flags are sent only when true. For example, ClearEdits true with nothing else set
        // produces 2, true, 0.
        if (target.ClearEdits) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(target.ClearEdits, stream);
        }
        if (target.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(target.PreferLocalValue, stream);
        }
        if (target.ClearPreferLocalValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(target.ClearPreferLocalValue, stream);
        }
        if (target.EditValue != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(target.EditValue, stream, false);
        }
        // The terminating 0 is written even when nothing else was, so an empty request is a single
        // 0.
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
