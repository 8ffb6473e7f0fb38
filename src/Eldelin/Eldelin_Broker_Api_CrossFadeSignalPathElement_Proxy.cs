/*
 * Mirrors a single integer of a remote element, milliseconds, for a client that holds an object id
 * in a remoting context. Populate reads tagged values from a byte buffer into the backing field,
 * and resets it to 0 first on every call after the initial one. The Milliseconds getter returns
 * the field through the base class's Read. Every incoming event id throws.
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
      public class Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy :
        SharedObject <Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.CrossFadeSignalPathElement
      {
        readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        readonly Int64 _oid;

        /// <summary>
        /// Defaults to 0, and Reset also sets it to 0. A missing milliseconds property therefore
        /// reads as 0, the same as a received 0.
        /// </summary>
        int _backing__Eldelin_Broker_Api_CrossFadeSignalPathElement_milliseconds;

        internal Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy (
          Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
          _cx = cx;
          _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow field copy, so the copy keeps the same context, object
        /// id and milliseconds value.
        /// </summary>
        protected override Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy Copy ()
        {
          var _ = (Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy) this.MemberwiseClone ();
          return _;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
            get{return _cx;}
          }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
            get{return _oid;}
          }

        internal void Reset ()
        {
          _backing__Eldelin_Broker_Api_CrossFadeSignalPathElement_milliseconds = 0;
        }

        internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
          if (!initial) {
            WriteBarrier (false);
            Reset ();
          }

          int index;
          // The loop ends at index 0, so props[0] is never looked up. An index past the end of
          // props throws IndexOutOfRangeException.
          while ((index = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props [index];
            switch (p.LocalId) {

            case 1: // milliseconds
              {
                _backing__Eldelin_Broker_Api_CrossFadeSignalPathElement_milliseconds = (int)
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                break;
              }

            default:
              // Skip must consume the value of a property this proxy does not store; otherwise the
              // next ReadFlexInt would read value bytes as an index.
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

        #region Zalsabex.Broker.Api.CrossFadeSignalPathElement
        Int32 Zalsabex.Broker.Api.CrossFadeSignalPathElement.Milliseconds {
          get{ return Read <Int32> (x=>x._backing__Eldelin_Broker_Api_CrossFadeSignalPathElement_milliseconds);}
        }
        #endregion
      }
    }
  }
}
