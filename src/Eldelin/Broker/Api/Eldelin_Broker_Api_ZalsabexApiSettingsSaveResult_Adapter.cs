using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for ZalsabexApiSettingsSaveResult.
    /// </summary>
    public class Eldelin_Broker_Api_ZalsabexApiSettingsSaveResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_ZalsabexApiSettingsSaveResult_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new ZalsabexApiSettingsSaveResult.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult ();
        }

        ///<summary>Populate a ZalsabexApiSettingsSaveResult using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. It has the same layout as the button-press result, minus the
            // message tag.
            Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult o = (Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // is_success
                    o.IsSuccess = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean (r, ref pos);
                    break;
                    case 2: // settings_json
                    o.SettingsJson = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 3: // errors
                    {
                        // This is the byte length of the list, written by BeginLengthPrefix. It is
                        // read and discarded to reach the count.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos); // skip array size
                        int n = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                        // The capacity is clamped to the bytes remaining, so a bad count cannot
                        // allocate a huge list. A negative count gives capacity 0 and no items.
                        o.Errors = new List<global::System.String> (Math.Max (0, Math.Min (n, r.Length - pos)));
                        for (int i = 0; i < n; ++i) {
                            var tmp = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                            o.Errors.Add (tmp);
                        }
                    }
                    break;
                    // Unknown tags are skipped by length, so peers with extra fields still parse.
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a ZalsabexApiSettingsSaveResult into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult o = (Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)obj;
            // A false value is not written, so the reader sees false whether it was sent or not.
            if (o.IsSuccess != false /* indicates success/failure of the settings saving. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (o.IsSuccess, stream);
            }

            if (o.SettingsJson != null /* json serialization of new apisetting data. or, null if nothing needs to change.  */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.SettingsJson, stream);
            }

            if (o.Errors != null /* if failure, indicates which settings items have specific errors. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                // The length covers the count and the items, so a reader can skip the whole list.
                int mark = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix (stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (o.Errors.Count, stream);
                foreach (var item in o.Errors) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString (item, stream);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix (stream, mark);
            }

            // The zero tag ends the property list.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a ZalsabexApiSettingsSaveResult.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a ZalsabexApiSettingsSaveResult.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>ZalsabexApiSettingsSaveResult has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_ZalsabexApiSettingsSaveResult_Adapter
} // End of namespace Eldelin.Broker.Api
