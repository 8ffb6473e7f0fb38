/*
 * Keeps a local copy of one remote volume normalization element, which holds a single gain value
 * in decibels, tied to a remoting context and an object id. Populate decodes indexed records into
 * that field and, for updates, first calls WriteBarrier and Reset. It raises no change
 * notification, and the only getter returns the field through the inherited Read helper.
 */
#pragma warning disable 108
#pragma warning disable 162
namespace Eldelin
{
    using global::System;
    using global::System.Threading.Tasks;

    using global::System.Collections.Generic;
    using global::Eldelin.Concurrency;
    using global::Zalsabex.Broker.Remoting;
    using global::Messaging;

    public class Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement
    {
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        internal
        Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy Copy()
        {
            var rv = (Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy)MemberwiseClone();
            return rv;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        #region _backing

        private double _backing__Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_gaindb;

        /// <summary>
        /// Reset sets the gain back to 0.0, so an update that omits the gain record leaves GainDb
        /// at 0.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_gaindb = default(double);
        }

        #endregion

        /// <summary>
        /// Runs the same record loop as the other proxy types: the index selects a mapping, LocalId
        /// 1 supplies the gain as a double, and every other id is skipped. Nothing is fired
        /// afterwards, so readers see a new value only when they read GainDb again.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (initial == false)
            {
                WriteBarrier(false);
                Reset();
            }

            int loc;
            while ((loc = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // An index outside props throws IndexOutOfRangeException before any read takes
                // place.
                var pm = props[loc];
                switch (pm.LocalId)
                {
                    case 1:
                        _backing__Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_gaindb = RemotingUtils.ReadDouble(r, ref pos);
                        break;
                    default:
                        pm.Skip(r, ref pos);
                        break;
                }
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                default:
                    // No event ids exist for this type, so every notification throws.
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }

        #region blocking properties

        double Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement.GainDb
        {
            // The lambda reads the gain from the instance that Read supplies.
            get { return Read(self => self._backing__Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_gaindb); }
        }

        #endregion
    }
}
#pragma warning restore 162
#pragma warning restore 108
