/*
 * Mirrors a remote grouped browser of a performer's shows on the client: it holds the list of
 * groups as an object reference resolved through the remoting context. Populate fills that
 * reference from a property stream. On updates after the first, it clears the reference beforehand
 * and raises Changed afterwards. Discard queues a call on the remote object that carries no
 * arguments and takes no result. No remote events are declared, so NotifyEvent rejects every id.
 */
using System;
using System.IO;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_PerformerShowsBrowser_Proxy : SharedObject<Eldelin_Broker_Api_PerformerShowsBrowser_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.PerformerShowsBrowser, Zalsabex.Broker.Api.GroupedBrowser<Zalsabex.Broker.Api.PerformerShowsBrowser, Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>
	{
		/// <summary>
		/// Both are fixed in the constructor; Discard uses them to address the remote object, and
		/// IReferenceTypeProxy hands them out.
		/// </summary>
		readonly IRemotingContext _cx;
		readonly long _oid;
		/// <summary>
		/// Holds the remote groups list as returned by the context, or null after Reset until a
		/// stream supplies it again.
		/// </summary>
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup> _backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___groups;

		internal Eldelin_Broker_Api_PerformerShowsBrowser_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_PerformerShowsBrowser_Proxy Copy()
		{
			// The shallow copy shares the context, the id and the same groups list object with the
			// original.
			var c = (Eldelin_Broker_Api_PerformerShowsBrowser_Proxy)MemberwiseClone();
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
			_backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___groups = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup>);
		}

		/// <summary>
		/// Loops over wire ids until a 0 terminator, and each id is looked up in props to find the
		/// LocalId that selects the field.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// Clearing before reading means an update that omits the groups property leaves the
			// groups list null.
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
						// GetObject reads the reference from the stream and advances pos; if the
						// object is not a DataList of groups, the cast throws
						// InvalidCastException.
						_backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___groups = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup>)_cx.GetObject(r, ref pos);
						break;
					default :
						// Skip consumes the value of any property this class does not store,
						// keeping pos aligned for the next id.
						p.Skip(r, ref pos);
						break;
				}
			}

			if(!initial) {
				// Raised only for updates, after the loop, so handlers see the new groups list.
				FireEvent(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, h => h(this));
			}
		}

		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			var __EVENT__ = eid;
			switch(__EVENT__) {
				default :
					// No event ids are handled here; each one throws.
					throw new MissingEventException("unknown event id: " + eid);
			}
		}

		static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerShowsBrowser>> Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerShowsBrowser>>();

		event System.Action<Zalsabex.Broker.Api.PerformerShowsBrowser> Zalsabex.Broker.Api.GroupedBrowser<Zalsabex.Broker.Api.PerformerShowsBrowser, Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Changed
		{
			add
			{
				AddHandler(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, value);
			}
		}

		void Zalsabex.Broker.Api.GroupedBrowser<Zalsabex.Broker.Api.PerformerShowsBrowser, Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Discard()
		{
			// The call is queued with Post, not made inline; the MemoryStream is never written to,
			// so the argument payload is an empty array, and no callback is passed, so nothing
			// reports completion.
			Post(clientcx => {
				using(var w = new MemoryStream()) {
					_cx.CallMethod(_oid,
						1152
					,	w.ToArray()
					);
				}
			});
		}

		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup> Zalsabex.Broker.Api.GroupedBrowser<Zalsabex.Broker.Api.PerformerShowsBrowser, Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Groups
		{
			get
			{
				// Returns the field through Read; it may be null if no stream has set it since the
				// last Reset.
				return Read(self => self._backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerShowsBrowser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___groups);
			}
		}
	}
}
