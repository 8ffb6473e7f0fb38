using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for ZalsabexApiSettingsButtonPressResult.
    /// </summary>
    public class Eldelin_Broker_Api_ZalsabexApiSettingsButtonPressResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_ZalsabexApiSettingsButtonPressResult_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new ZalsabexApiSettingsButtonPressResult.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult ();
        }

        ///<summary>Populate a ZalsabexApiSettingsButtonPressResult using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // Properties arrive as a sequence of tags, each followed by its value, and the
            // sequence ends at a zero tag. Fields whose tag never appears keep whatever value the
            // object already had.
            Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult o = (Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                // The tag indexes the mapping table, and the switch uses the mapping's local id.
                // Tags must therefore stay inside the bounds of props.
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
                        // This is the byte length that BeginLengthPrefix/EndLengthPrefix wrote
                        // around the list. It is read only to move pos past it.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos); // skip array size
                        int n = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                        // The initial capacity is capped at the number of bytes left, so a large
                        // or corrupt count cannot force a huge allocation up front. A negative
                        // count gives a capacity of 0, and the loop below then does not run.
                        o.Errors = new List<global::System.String> (Math.Max (0, Math.Min (n, r.Length - pos)));
                        for (int i = 0; i < n; ++i) {
                            var tmp = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                            o.Errors.Add (tmp);
                        }
                    }
                    break;
                    case 4: // message
                    o.Message = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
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
            Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult o = (Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)obj;
            // Default values (false, null) are left out of the stream. A reader therefore cannot
            // tell false from absent.
            if (o.IsSuccess != false /* indicates success/failure of the button press action. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (o.IsSuccess, stream);
            }

            if (o.SettingsJson != null /* json serialization of new apisetting data. or, null if the settings don&apos;t need to change in response to the button.  */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.SettingsJson, stream);
            }

            if (o.Errors != null /* if failure, indicates which settings items have specific errors. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                // The length wraps the count and all items, so a reader can skip the whole list
                // without parsing it.
                int mark = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix (stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (o.Errors.Count, stream);
                foreach (var item in o.Errors) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString (item, stream);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix (stream, mark);
            }

            if (o.Message != null /* optional human readable message to display in the popup. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.Message, stream);
            }

            // The zero tag ends the property list. Populate loops until it sees this tag, so it
            // must always be written last.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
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
