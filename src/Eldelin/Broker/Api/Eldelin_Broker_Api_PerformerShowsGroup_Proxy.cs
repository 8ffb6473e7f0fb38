/*
 * Mirrors one group of a performer's shows on the client. It holds an optional year and a
 * reference to the list of show items in that group. Populate reads both from a property stream,
 * and on updates after the first it resets them to null beforehand and raises Changed afterwards.
 * Load and Discard serialize their arguments, if any, and queue a remote call on this object's id;
 * Load hands the result back through the client context when a callback is given. NotifyEvent
 * accepts no event ids.
 */
using System;
using System.IO;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_PerformerShowsGroup_Proxy : SharedObject<Eldelin_Broker_Api_PerformerShowsGroup_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>
	{
		/// <summary>
		/// Set once in the constructor and used by Load and Discard to target the remote object.
		/// </summary>
		readonly IRemotingContext _cx;
		readonly long _oid;
		/// <summary>
		/// Nullable year: Reset makes it null, and the stream may also supply no value.
		/// </summary>
		System.Nullable<System.Int32> _backing__Eldelin_Broker_Api_PerformerShowsGroup_year;
		/// <summary>
		/// Remote list of show items resolved through the context; it is null until a stream
		/// supplies it.
		/// </summary>
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___items;

		internal Eldelin_Broker_Api_PerformerShowsGroup_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_PerformerShowsGroup_Proxy Copy()
		{
			// Shallow copy, so the copy refers to the same items list object as the original.
			var c = (Eldelin_Broker_Api_PerformerShowsGroup_Proxy)MemberwiseClone();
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
			_backing__Eldelin_Broker_Api_PerformerShowsGroup_year = default(System.Nullable<System.Int32>);
			_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___items = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem>);
		}

		/// <summary>
		/// Decodes id and value pairs until an id of 0, and props turns each wire id into a
		/// LocalId: 1 is the year, 2 is the items list, and anything else is skipped.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// On updates, the fields are cleared first, so a property missing from the stream
			// becomes null instead of staying stale.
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
						// ReadOptionalInteger yields an int?, so a stream can set the year to
						// null.
						_backing__Eldelin_Broker_Api_PerformerShowsGroup_year = RemotingUtils.ReadOptionalInteger(r, ref pos);
						break;
					case 2 :
						_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___items = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem>)_cx.GetObject(r, ref pos);
						break;
					default :
						// Skip must consume the unknown value, or the next ReadFlexInt would read
						// from the middle of it.
						p.Skip(r, ref pos);
						break;
				}
			}

			if(!initial) {
				// Handlers run after both fields are updated; the initial population raises
				// nothing.
				FireEvent(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, h => h(this));
			}
		}

		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			var __EVENT__ = eid;
			switch(__EVENT__) {
				default :
					// With no cases, any event id throws MissingEventException.
					throw new MissingEventException("unknown event id: " + eid);
			}
		}

		static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerShowsGroup>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerShowsGroup>>();

		event System.Action<Zalsabex.Broker.Api.PerformerShowsGroup> Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Changed
		{
			add
			{
				AddHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___ChangedEvent, value);
			}
		}

		/// <summary>
		/// e.g. Load(20, 10) writes 20 and then 10 into the payload, in that order, and sends it to
		/// the remote object; the response is wrapped in a Result and posted to clientcx.
		/// </summary>
		void Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Load(int offset, int count, ResultCallback cb_result)
		{
			Post(clientcx => {
				using(var w = new MemoryStream()) {
					RemotingUtils.WriteInteger(offset, w);
					RemotingUtils.WriteInteger(count, w);
					_cx.CallMethod(_oid,
						1150
					,	w.ToArray()
					,	(Result<byte[]> result) => {
						// With a null cb_result, the response is dropped and nothing is posted
						// back to the client context.
						if(cb_result != null) clientcx.Post(() => {
							cb_result(new Result(result));
						});
					}
					);
				}
			});
		}

		void Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Discard()
		{
			Post(clientcx => {
				using(var w = new MemoryStream()) {
					// The stream stays empty, so the call carries an empty argument array and
					// passes no result callback.
					_cx.CallMethod(_oid,
						1151
					,	w.ToArray()
					);
				}
			});
		}

		System.Nullable<System.Int32> Zalsabex.Broker.Api.PerformerShowsGroup.Year
		{
			get
			{
				// Returns the year through Read; it is null when the remote side sent no value or
				// after a Reset.
				return Read(self => self._backing__Eldelin_Broker_Api_PerformerShowsGroup_year);
			}
		}

		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem> Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerShowsGroup, Zalsabex.Broker.Api.ShowBrowserItem>.Items
		{
			get
			{
				return Read(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerShowsGroup__Eldelin_Broker_Api_ShowBrowserItem___items);
			}
		}
	}
}
