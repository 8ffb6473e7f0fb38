/*
 * Mirrors a pair of integers of a remote element, frombitspersample and tobitspersample, for a
 * client that holds its object id and remoting context. Populate decodes index and value pairs
 * from a byte buffer, using each PropertyMapping's LocalId to choose the field. It clears both
 * fields to 0 before every non-initial update. The two getters read the fields through the base
 * class's Read. Events are not supported, and any event id throws.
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
      public class Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy :
        SharedObject <Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement
      {
        readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        readonly Int64 _oid;

        /// <summary>
        /// These are plain int, not int?, so a missing property and a received 0 both read as 0.
        /// </summary>
        int _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_frombitspersample;
        int _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_tobitspersample;

        internal Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy (
          Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
          _cx = cx;
          _oid = oid;
        }

        protected override Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy Copy ()
        {
          var _ = (Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy) this.MemberwiseClone ();
          return _;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
            get{return _cx;}
          }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
            get{return _oid;}
          }

        /// <summary>
        /// Because both fields reset to 0, an update that carries only tobitspersample, say 24,
        /// leaves FromBitsPerSample at 0 instead of its old value.
        /// </summary>
        internal void Reset ()
        {
          _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_frombitspersample = 0;
          _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_tobitspersample = 0;
        }

        internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
          if (!initial) {
            WriteBarrier (false);
            Reset ();
          }

          int index;
          // Each ReadFlexInt advances pos past the index, and each case advances it past the
          // value. An index of 0 ends the loop.
          while ((index = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props [index];
            switch (p.LocalId) {

            // The result of ReadInteger is cast to int before it is stored; case 2 does the same.
            case 1: // frombitspersample
              {
                _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_frombitspersample = (int)
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                break;
              }

            case 2: // tobitspersample
              {
                _backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_tobitspersample = (int)
                  Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                break;
              }

            default:
              // Properties this proxy does not map are consumed by their own mapping, so the next
              // index is read from the right offset.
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

        #region Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement
        Int32 Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement.FromBitsPerSample {
          get{ return Read <Int32> (x=>x._backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_frombitspersample);}
        }

        Int32 Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement.ToBitsPerSample {
          get{ return Read <Int32> (x=>x._backing__Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_tobitspersample);}
        }
        #endregion
      }
    }
  }
}
