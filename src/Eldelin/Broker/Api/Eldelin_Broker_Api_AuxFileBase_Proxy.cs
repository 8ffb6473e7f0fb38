/*
 * Holds the last known properties of a remote auxiliary-file object, identified by a remoting
 * context and an object id. Populate decodes a property stream into three backing fields, and the
 * interface getters hand those fields out through the base Read call. The first populate fills
 * fields on top of their defaults. A later populate calls WriteBarrier(false) and Reset first, so
 * each update replaces the whole property set. The object handles no events.
 */
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_AuxFileBase_Proxy : SharedObject<Eldelin_Broker_Api_AuxFileBase_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.AuxFileBase
	{
		private readonly IRemotingContext _cx;
		private readonly long _oid;

		internal Eldelin_Broker_Api_AuxFileBase_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the copy shares _cx and _oid and holds the same
		/// Broker reference.
		/// </summary>
		protected override Eldelin_Broker_Api_AuxFileBase_Proxy Copy()
		{
			Eldelin_Broker_Api_AuxFileBase_Proxy cl_this = (Eldelin_Broker_Api_AuxFileBase_Proxy) MemberwiseClone();
			return cl_this;
		}

		IRemotingContext IReferenceTypeProxy.Context
		{
			get { return _cx; }
		}

		long IReferenceTypeProxy.ObjectId
		{
			get { return _oid; }
		}

		private long _backing__Eldelin_Broker_Api_AuxFileBase_auxfileid;

		private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_AuxFileBase_broker;

		private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AuxFileBase_source;

		internal void Reset()
		{
			 _backing__Eldelin_Broker_Api_AuxFileBase_auxfileid = 0L;
			 _backing__Eldelin_Broker_Api_AuxFileBase_broker = null;
			 _backing__Eldelin_Broker_Api_AuxFileBase_source = default(Zalsabex.Broker.Api.MediaSource);
		}

		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// Clearing the fields before an update means a property missing from the stream ends
			// at its default. For example, an update carrying only the aux file id leaves broker
			// null and source at default(MediaSource).
			if(!initial) { WriteBarrier(false); Reset(); }
			int gf_id;
			// Property ids are read until a zero terminator. Each id indexes props, so it must be
			// below props.Length, and that mapping's LocalId picks the field.
			while((gf_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping gf_pm = props[gf_id];
				switch(gf_pm.LocalId) {
				case 1:
				{ 
					Eldelin_Broker_Api_AuxFileBase_Proxy gf_self = this;
					long gf_val;
					gf_val = RemotingUtils.ReadLong(r, ref pos);
					gf_self._backing__Eldelin_Broker_Api_AuxFileBase_auxfileid = gf_val;
				} 
				break;
				case 2:
				{ 
					Eldelin_Broker_Api_AuxFileBase_Proxy gf_self = this;
					Zalsabex.Broker.Api.Broker gf_val;
					gf_val = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos);
					gf_self._backing__Eldelin_Broker_Api_AuxFileBase_broker = gf_val;
				} 
				break;
				case 3:
				{ 
					Eldelin_Broker_Api_AuxFileBase_Proxy gf_self = this;
					Zalsabex.Broker.Api.MediaSource gf_val;
					// The source travels as an integer and is cast straight to MediaSource.
					gf_val = (Zalsabex.Broker.Api.MediaSource) RemotingUtils.ReadInteger(r, ref pos);
					gf_self._backing__Eldelin_Broker_Api_AuxFileBase_source = gf_val;
				} 
				break;
				default:
					// Unknown local ids are skipped through their mapping, which keeps pos aligned
					// on the next id.
					gf_pm.Skip(r, ref pos);
					break;
				}
			}
			if(!initial) {
			}
		}

		/// <summary>
		/// No event id has a case, so any event delivered here throws MissingEventException.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
			}
		}

		long Zalsabex.Broker.Api.AuxFileBase.AuxFileId
		{
			get
			{
				return Read((self) => self._backing__Eldelin_Broker_Api_AuxFileBase_auxfileid);
			}
		}

		Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.AuxFileBase.Broker
		{
			get
			{
				return Read((self) => self._backing__Eldelin_Broker_Api_AuxFileBase_broker);
			}
		}

		Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.AuxFileBase.Source
		{
			get
			{
				return Read((self) => self._backing__Eldelin_Broker_Api_AuxFileBase_source);
			}
		}
	}
}
