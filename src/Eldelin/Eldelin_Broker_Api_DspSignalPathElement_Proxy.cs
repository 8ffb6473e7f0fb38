/*
 * Mirrors ten properties of a remote processing element, six strings and four optional numbers,
 * for a client that holds its object id and remoting context. Populate walks a byte buffer of
 * index and value pairs and maps each index through the supplied PropertyMapping array to a local
 * id from 1 to 10. It then stores the decoded value in the matching backing field. On every call
 * after the initial one, the fields are cleared to null first, so the copy holds only what the
 * latest update sent. The interface getters return the fields through the base class's Read, and
 * no event ids are accepted.
 */
using System;
using System.Linq;
using Eldelin.Concurrency;

namespace Eldelin
{
  namespace Broker
  {
    namespace Api
    {
      public class Eldelin_Broker_Api_DspSignalPathElement_Proxy :
        SharedObject <Eldelin_Broker_Api_DspSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DspSignalPathElement
      {
        readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        readonly Int64 _oid;

        /// <summary>
        /// Every field here is a reference or nullable type, so null means the property was not
        /// present in the last update. Unlike the plain int fields of other proxies, an absent
        /// number here is distinguishable from 0.
        /// </summary>
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_subtype;
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_presetkey;
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_presetname;
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_modename;
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_model;
        string _backing__Eldelin_Broker_Api_DspSignalPathElement_stringvalue;
        double? _backing__Eldelin_Broker_Api_DspSignalPathElement_value;
        double? _backing__Eldelin_Broker_Api_DspSignalPathElement_truepeak;
        int? _backing__Eldelin_Broker_Api_DspSignalPathElement_fromsamplerate;
        int? _backing__Eldelin_Broker_Api_DspSignalPathElement_tosamplerate;

        internal Eldelin_Broker_Api_DspSignalPathElement_Proxy (
          Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
          _cx = cx;
          _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone copies all ten fields shallowly, so reassigning a field on one instance
        /// does not affect the other.
        /// </summary>
        protected override Eldelin_Broker_Api_DspSignalPathElement_Proxy Copy ()
        {
          var _ = (Eldelin_Broker_Api_DspSignalPathElement_Proxy) this.MemberwiseClone ();
          return _;
        }

        /// <summary>
        /// Context and ObjectId return the constructor arguments unchanged. Both fields are
        /// readonly, so they stay fixed for the proxy's lifetime.
        /// </summary>
        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
            get{return _cx;}
          }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
            get{return _oid;}
          }

        /// <summary>
        /// Must clear all ten fields. A field left out here would keep its old value whenever a
        /// later update omits that property.
        /// </summary>
        internal void Reset ()
        {
          _backing__Eldelin_Broker_Api_DspSignalPathElement_subtype = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_presetkey = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_presetname = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_modename = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_model = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_stringvalue = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_value = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_truepeak = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_fromsamplerate = null;
          _backing__Eldelin_Broker_Api_DspSignalPathElement_tosamplerate = null;
        }

        internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
          // The initial call relies on the nulls of a newly constructed object and skips both the
          // barrier and Reset.
          if (!initial) {
            WriteBarrier (false);
            Reset ();
          }

          int index;
          // Example: suppose props[4].LocalId is 3 and props[9].LocalId is 7. Bytes decoding to
          // index 4, a string, index 9, an optional double, then 0 set presetname and value; after
          // a reset, the other eight fields stay null.
          while ((index = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props [index];
            // Dispatch is on the mapping's LocalId, not on the wire index, so the wire numbering
            // can differ from the ids 1 to 10 below.
            switch (p.LocalId) {

            case 1: // subtype
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_subtype =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 2: // presetkey
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_presetkey =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 3: // presetname
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_presetname =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 4: // modename
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_modename =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 5: // model
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_model =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 6: // stringvalue
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_stringvalue =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 7: // value
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_value =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble (r, ref pos);
                break;
              }

            case 8: // truepeak
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_truepeak =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble (r, ref pos);
                break;
              }

            case 9: // fromsamplerate
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_fromsamplerate =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger (r, ref pos);
                break;
              }

            case 10: // tosamplerate
              {
                _backing__Eldelin_Broker_Api_DspSignalPathElement_tosamplerate =
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger (r, ref pos);
                break;
              }

            default:
              // Unknown local ids, including any outside 1 to 10, are skipped by their mapping,
              // which keeps decoding aligned for the next index.
              p.Skip (r, ref pos);
              break;
            }
          }

          if (!initial) {
          }
        }

        /// <summary>
        /// There are no cases, so any event id throws MissingEventException with the id in its
        /// message, and pos is not advanced.
        /// </summary>
        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent (
          Int32 eid, byte[] r, ref int pos)
        {
          switch (eid) {

          default:
            throw new Zalsabex.Broker.Remoting.MissingEventException (
              "unknown event id: " + eid);
          }
        }

        #region Zalsabex.Broker.Api.DspSignalPathElement
        string Zalsabex.Broker.Api.DspSignalPathElement.SubType {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_subtype);}
        }

        string Zalsabex.Broker.Api.DspSignalPathElement.PresetKey {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_presetkey);}
        }

        string Zalsabex.Broker.Api.DspSignalPathElement.PresetName {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_presetname);}
        }

        string Zalsabex.Broker.Api.DspSignalPathElement.ModeName {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_modename);}
        }

        string Zalsabex.Broker.Api.DspSignalPathElement.Model {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_model);}
        }

        string Zalsabex.Broker.Api.DspSignalPathElement.StringValue {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_stringvalue);}
        }

        /// <summary>
        /// Value and TruePeak return double? from Read, so callers must handle null as well as a
        /// number.
        /// </summary>
        Double? Zalsabex.Broker.Api.DspSignalPathElement.Value {
          get{ return Read <Double?> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_value);}
        }

        Double? Zalsabex.Broker.Api.DspSignalPathElement.TruePeak {
          get{ return Read <Double?> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_truepeak);}
        }

        /// <summary>
        /// FromSampleRate and ToSampleRate return the int? fields, so null here means the rate was
        /// not present in the last decoded update.
        /// </summary>
        int? Zalsabex.Broker.Api.DspSignalPathElement.FromSampleRate {
          get{ return Read <int?> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_fromsamplerate);}
        }

        int? Zalsabex.Broker.Api.DspSignalPathElement.ToSampleRate {
          get{ return Read <int?> (x=>x._backing__Eldelin_Broker_Api_DspSignalPathElement_tosamplerate);}
        }
        #endregion
      }
    }
  }
}
