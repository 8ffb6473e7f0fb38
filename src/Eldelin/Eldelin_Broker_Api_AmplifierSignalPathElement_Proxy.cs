/*
 * Holds a client-side copy of a remote element's two string properties, method and stringvalue,
 * tied to a remoting context and object id. Populate decodes property values from a byte buffer
 * into the backing fields, and clears them first on any call after the initial one. The interface
 * getters read those fields back through the base class's Read. Remote events are not handled, and
 * every event id is rejected.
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
      /// <summary>
      /// Its members are explicit interface implementations, so Method, StringValue, Context and
      /// ObjectId can only be reached through the interfaces.
      /// </summary>
      public class Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy :
        SharedObject <Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.AmplifierSignalPathElement
      {
        readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        readonly Int64 _oid;

        string _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_method;
        string _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_stringvalue;

        internal Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy (
          Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
          _cx = cx;
          _oid = oid;
        }

        protected override Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy Copy ()
        {
          var _ = (Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy) this.MemberwiseClone ();
          return _;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
            get{return _cx;}
          }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
            get{return _oid;}
          }

        /// <summary>
        /// Sets both strings to null. A later Populate then leaves any property it does not receive
        /// as null instead of keeping the previous value.
        /// </summary>
        internal void Reset ()
        {
          _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_method = null;
          _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_stringvalue = null;
        }

        /// <summary>
        /// Reads index and value pairs starting at pos until it reads an index of 0. Each index
        /// selects a PropertyMapping, and its LocalId picks the field. For example, the sequence
        /// index 3 (mapping LocalId 2), a string, then 0 sets only stringvalue; on a non-initial
        /// call, method is left null. pos ends just past the terminating 0.
        /// </summary>
        internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
          // Any call after the first runs WriteBarrier(false) before touching the fields, then
          // clears them.
          if (!initial) {
            WriteBarrier (false);
            Reset ();
          }

          int index;
          while ((index = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props [index];
            switch (p.LocalId) {

            case 1: // method
              {
                _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_method = (string)
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            case 2: // stringvalue
              {
                _backing__Eldelin_Broker_Api_AmplifierSignalPathElement_stringvalue = (string)
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                break;
              }

            default:
              p.Skip (r, ref pos);
              break;
            }
          }

          if (!initial) {
          }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent (
          Int32 eid, byte[] r, ref int pos)
        {
          switch (eid) {

          default:
            throw new Zalsabex.Broker.Remoting.MissingEventException (
              "unknown event id: " + eid);
          }
        }

        #region Zalsabex.Broker.Api.AmplifierSignalPathElement
        string Zalsabex.Broker.Api.AmplifierSignalPathElement.Method {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_AmplifierSignalPathElement_method);}
        }

        string Zalsabex.Broker.Api.AmplifierSignalPathElement.StringValue {
          get{ return Read <string> (x=>x._backing__Eldelin_Broker_Api_AmplifierSignalPathElement_stringvalue);}
        }
        #endregion
      }
    }
  }
}
