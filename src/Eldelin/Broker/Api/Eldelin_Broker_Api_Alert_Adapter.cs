using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for Alert.
    /// </summary>
    public class Eldelin_Broker_Api_Alert_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_Alert_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new Alert.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.Alert ();
        }

        ///<summary>Populate a Alert using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Each case must read exactly the encoding that Serialize uses
            // for that tag.
            Zalsabex.Broker.Api.Alert o = (Zalsabex.Broker.Api.Alert)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // alert_id
                    o.AlertId = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid (r, ref pos);
                    break;
                    case 2: // type
                    // The integer is cast straight to AlertType with no range check, so values
                    // from a newer peer pass through unchanged.
                    o.Type = (Zalsabex.Broker.Api.AlertType)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                    break;
                    case 3: // sender
                    o.Sender = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 4: // name
                    o.Name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 5: // zone_id
                    // The zone id is optional. Its absence is kept as null rather than a default
                    // id.
                    o.ZoneId = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalSooid (r, ref pos);
                    break;
                    case 6: // wait_until_idle
                    o.WaitUntilIdle = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean (r, ref pos);
                    break;
                    case 7: // text_key
                    o.TextKey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 8: // text_parameters
                    {
                        // This is the byte length from BeginLengthPrefix. It is read only to move
                        // past it to the entry count.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos); // skip dictionary size
                        int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos); // read dictionary count
                        // Unlike the settings lists, the dictionary is not given an initial
                        // capacity.
                        o.TextParameters = new Dictionary<string,string> ();
                        for (int i = 0; i < count; ++i) {
                            string _key_ = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                            string _value_ = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                            // Add throws on a duplicate key, so a stream that repeats a key fails
                            // to populate.
                            o.TextParameters.Add (_key_, _value_);
                        }
                    }
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a Alert into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.Alert o = (Zalsabex.Broker.Api.Alert)obj;
            if (o.AlertId != new global::System.Sooid () /* the alert id. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (o.AlertId, stream);
            }

            // The default AlertType value is not written, so the reader falls back to that same
            // default.
            if (o.Type != new Zalsabex.Broker.Api.AlertType () /* alert type. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger ((int)o.Type, stream);
            }

            if (o.Sender != null /* the identification of alert issuer. expect to be alertsystem, playbacksystem, sound, or transportmuse. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.Sender, stream);
            }

            if (o.Name != null /* a distinct name for the error, unique to broker. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.Name, stream);
            }

            // The zone id is written only when present. A null means the alert is not tied to a
            // zone.
            if (o.ZoneId != null /* if present, specifies that the error is specific to the zone. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (5, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalSooid (o.ZoneId, stream);
            }

            // A false value is omitted and reads back as false.
            if (o.WaitUntilIdle != false /* indicates whether or not the alert should defer until playback is idle. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (6, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (o.WaitUntilIdle, stream);
            }

            if (o.TextKey != null /* the text to be displayed. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (7, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.TextKey, stream);
            }

            if (o.TextParameters != null /* the parameters to the text key */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (8, stream);
                // The length wraps the count and the key/value strings, so a reader can skip the
                // whole map.
                int mark = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix (stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (o.TextParameters.Count, stream);
                // Each entry is written as a key string followed by its value string, and Populate
                // reads them in that order.
                foreach (var pair in o.TextParameters) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString (pair.Key, stream);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString (pair.Value, stream);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix (stream, mark);
            }

            // The zero tag must follow the last property.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a Alert.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a Alert.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>Alert has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_Alert_Adapter
} // End of namespace Eldelin.Broker.Api
