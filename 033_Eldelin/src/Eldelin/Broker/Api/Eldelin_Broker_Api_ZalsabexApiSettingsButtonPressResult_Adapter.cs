using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for ZalsabexApiSettingsButtonPressResult.
    /// </summary>
    public class Eldelin_Broker_Api_ZalsabexApiSettingsButtonPressResult_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
    {
        private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_ZalsabexApiSettingsButtonPressResult_Adapter (Eldelin.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new ZalsabexApiSettingsButtonPressResult.</summary>
        public object Create (long oid)
        {
            return new Eldelin.Broker.Api.ZalsabexApiSettingsButtonPressResult ();
        }

        ///<summary>Populate a ZalsabexApiSettingsButtonPressResult using the provided byte buffer.</summary>
        public void Populate (Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // Properties arrive as a sequence of tags, each followed by its value, and the
            // sequence ends at a zero tag. Fields whose tag never appears keep whatever value the
            // object already had.
            Eldelin.Broker.Api.ZalsabexApiSettingsButtonPressResult o = (Eldelin.Broker.Api.ZalsabexApiSettingsButtonPressResult)obj;
            int prop;
            while ((prop = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                // The tag indexes the mapping table, and the switch uses the mapping's local id.
                // Tags must therefore stay inside the bounds of props.
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // is_success
                    o.IsSuccess = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean (r, ref pos);
                    break;
                    case 2: // settings_json
                    o.SettingsJson = Eldelin.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 3: // errors
                    {
                        // This is the byte length that BeginLengthPrefix/EndLengthPrefix wrote
                        // around the list. It is read only to move pos past it.
                        Eldelin.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos); // skip array size
                        int n = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                        // The initial capacity is capped at the number of bytes left, so a large
                        // or corrupt count cannot force a huge allocation up front. A negative
                        // count gives a capacity of 0, and the loop below then does not run.
                        o.Errors = new List<global::System.String> (Math.Max (0, Math.Min (n, r.Length - pos)));
                        for (int i = 0; i < n; ++i) {
                            var tmp = Eldelin.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                            o.Errors.Add (tmp);
                        }
                    }
                    break;
                    case 4: // message
                    o.Message = Eldelin.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    // New fields from a newer peer are passed over by their length, so older
                    // readers stay compatible.
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a ZalsabexApiSettingsButtonPressResult into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Eldelin.Broker.Api.ZalsabexApiSettingsButtonPressResult o = (Eldelin.Broker.Api.ZalsabexApiSettingsButtonPressResult)obj;
            // Default values (false, null) are left out of the stream. A reader therefore cannot
            // tell false from absent.
            if (o.IsSuccess != false /* indicates success/failure of the button press action. */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean (o.IsSuccess, stream);
            }

            if (o.SettingsJson != null /* json serialization of new apisetting data. or, null if the settings don&apos;t need to change in response to the button.  */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString (o.SettingsJson, stream);
            }

            if (o.Errors != null /* if failure, indicates which settings items have specific errors. */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                // The length wraps the count and all items, so a reader can skip the whole list
                // without parsing it.
                int mark = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix (stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteInteger (o.Errors.Count, stream);
                foreach (var item in o.Errors) {
                    Eldelin.Broker.Remoting.RemotingUtils.WriteString (item, stream);
                }
                Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix (stream, mark);
            }

            if (o.Message != null /* optional human readable message to display in the popup. */) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString (o.Message, stream);
            }

            // The zero tag ends the property list. Populate loops until it sees this tag, so it
            // must always be written last.
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a ZalsabexApiSettingsButtonPressResult.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a ZalsabexApiSettingsButtonPressResult.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>ZalsabexApiSettingsButtonPressResult has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            // This type exposes no remote methods, so every call is answered with NotSupported.
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_ZalsabexApiSettingsButtonPressResult_Adapter
} // End of namespace Eldelin.Broker.Api
