/*
 * Holds a client-side mirror of a remote browser item: its loaded flag, load state and sort key,
 * tied to a remoting context and an object id. Populate decodes a property stream into the three
 * backing fields. On every update after the first, it clears the fields beforehand and raises
 * Changed afterwards. The interface getters return those fields through Read, and since no remote
 * events are declared, every notification sent to this object throws.
 */
using System;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_BrowserItem_Proxy : SharedObject<Eldelin_Broker_Api_BrowserItem_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.BrowserItem
	{
		/// <summary>
		/// The context and object id are set once in the constructor and exposed only through
		/// IReferenceTypeProxy.
		/// </summary>
		readonly IRemotingContext _cx;
		readonly long _oid;
		bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;
		Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;
		string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;

		internal Eldelin_Broker_Api_BrowserItem_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_BrowserItem_Proxy Copy()
		{
			// MemberwiseClone copies shallowly, so the copy shares the context, the id and the
			// same sort key string instance.
			var c = (Eldelin_Broker_Api_BrowserItem_Proxy)MemberwiseClone();
			return c;
		}

		IRemotingContext IReferenceTypeProxy.Context
		{
			get { return _cx; }
		}

		long IReferenceTypeProxy.ObjectId
		{
			get
			{
 				return _oid;
			}
		}

		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_BrowserItem_isloaded = default(System.Boolean);
			_backing__Eldelin_Broker_Api_BrowserItem_loadstate = default(Zalsabex.Broker.Api.BrowserItemLoadState);
			_backing__Eldelin_Broker_Api_BrowserItem_sortkey = default(string);
		}

		/// <summary>
		/// Reads pairs of wire id and value until an id of 0, and props maps each wire id to the
		/// LocalId that picks the field; an id past the end of props throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// On an update, the fields are reset before reading, so any property absent from the
			// stream ends at its default instead of keeping the previous value.
			if(!initial) {
				WriteBarrier(false);
				Reset();
			}

			for(;;) {
				var id = RemotingUtils.ReadFlexInt(r, ref pos);
				if(id == 0) break;
				var p = props[id];
				switch(p.LocalId) {
					case 1 :
						_backing__Eldelin_Broker_Api_BrowserItem_isloaded = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 2 :
						_backing__Eldelin_Broker_Api_BrowserItem_loadstate = (Zalsabex.Broker.Api.BrowserItemLoadState)RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 3 :
						_backing__Eldelin_Broker_Api_BrowserItem_sortkey = RemotingUtils.ReadString(r, ref pos);
						break;
					// An unmapped LocalId still consumes its value through Skip so pos lands on
					// the next id; e.g. a stream of id x, a string, then 0, with props[x].LocalId
					// 3, sets only the sort key and stops.
					default :
						p.Skip(r, ref pos);
						break;
				}
			}

			if(!initial) {
				// Changed fires once, after every field is read, and never on the initial
				// population.
				FireEvent(Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h(this));
			}
		}

		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			var __EVENT__ = eid;
			switch(__EVENT__) {
				default :
					throw new MissingEventException("unknown event id: " + eid);
			}
		}

		/// <summary>
		/// This single static instance is passed to AddHandler, RemoveHandler and FireEvent, so all
		/// three address the same Changed event.
		/// </summary>
		static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.BrowserItem>> Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.BrowserItem>>();

		event System.Action<Zalsabex.Broker.Api.BrowserItem> Zalsabex.Broker.Api.BrowserItem.Changed
		{
			add
			{
				AddHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
			}
		}

		bool Zalsabex.Broker.Api.BrowserItem.IsLoaded
		{
			get
			{
				return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
			}
		}

		Zalsabex.Broker.Api.BrowserItemLoadState Zalsabex.Broker.Api.BrowserItem.LoadState
		{
			get
			{
				return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
			}
		}

		string Zalsabex.Broker.Api.BrowserItem.SortKey
		{
			get
			{
				return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
			}
		}
	}
}
