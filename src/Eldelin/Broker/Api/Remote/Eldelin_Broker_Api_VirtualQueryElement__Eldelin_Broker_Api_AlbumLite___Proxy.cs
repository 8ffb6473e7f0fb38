/*
 * Proxies a remote VirtualQueryElement of AlbumLite, identified by a remoting context and an
 * object id. The owning remoting code calls Populate with a byte buffer to fill the selection flag
 * and the data. The getters read those fields through Read. A later, non-initial Populate clears
 * the fields, refills them and then raises Changed. Pushed events are not supported, and every
 * event id is rejected.
 */
using Zalsabex.Broker;
using System;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Api.Remote
{
	public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy,RemotingThread>
		,IReferenceTypeProxy
, VirtualQueryElement<AlbumLite>		
	{
		readonly IRemotingContext _cx;
		readonly long _oid;
		internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy(
			IRemotingContext cx,
			 long oid
		)	
		{
			_cx = cx;
			_oid = oid;
		}
		protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy Copy()
		{
			// MemberwiseClone makes a shallow copy, so the clone shares the context, the object id
			// and the data reference.
			Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy h = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy)MemberwiseClone();
			return h;
		}
		IRemotingContext IReferenceTypeProxy.Context
	    {
	        get  { return _cx; }
	    }

		Int64 IReferenceTypeProxy.ObjectId
		{
			get  { return _oid; }
		}
		bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___isselected;
		Zalsabex.Broker.Api.AlbumLite _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___data;
		/// <summary>
		/// Sets both fields back to their defaults, so a property missing from an update stream
		/// does not keep its old value.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___isselected = default(bool);
			_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___data = default(Zalsabex.Broker.Api.AlbumLite);
		}

		internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
		{
			// For an update, unlike the first fill, the barrier and Reset run before reading, so
			// the fields reflect only this buffer.
			if(!initial)
			{
				WriteBarrier(false);
				Reset();
			}
			Int32 id;
			// Each entry is a flex-encoded property id followed by its value, and an id of 0 ends
			// the list. The id indexes props, whose LocalId picks the field: for example, LocalId
			// 1 reads a boolean into the selection flag.
			while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				PropertyMapping p = props[id];
				switch(p.LocalId)
				{
					case 1:
					{
						_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___isselected = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					}
					case 2:
					{
						_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___data = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
						break;
					}
					default:
					{
						// Properties this proxy does not know are skipped through their mapping,
						// which keeps pos aligned for the next id.
						p.Skip(r, ref pos);
						break;
					}
				}
			}
			if(!initial)
			{
				// Changed fires only for updates, and only after every field has been read.
				FireEvent<Action<VirtualQueryElement<AlbumLite>>>(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___ChangedEvent, h => h(this));
			}
		}

		void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
		{
			switch(eid)
			{
				default:
				// No event ids are handled, so any notification throws.
				throw new MissingEventException("unknown event id: " + eid.ToString());
			}
		}

		private static Eldelin.Concurrency.Event<Action<VirtualQueryElement<AlbumLite>>> Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___ChangedEvent = new Eldelin.Concurrency.Event<Action<VirtualQueryElement<AlbumLite>>>();
		event Action<VirtualQueryElement<AlbumLite>> VirtualQueryElement<AlbumLite>.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___ChangedEvent, value); }
		}
		bool VirtualQueryElement<AlbumLite>.IsSelected
		{
			// The value is read through Read with a selector rather than from the field directly.
			get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___isselected); }
		}
		Zalsabex.Broker.Api.AlbumLite VirtualQueryElement<AlbumLite>.Data
		{
			get { return Read<Zalsabex.Broker.Api.AlbumLite>(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___data); }
		}
	}
}
