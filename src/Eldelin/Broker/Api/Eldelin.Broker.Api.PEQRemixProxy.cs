/*
 * Holds the two list properties of one remote object, named by _oid and reached through _cx, and
 * turns the PEQRemix interface calls into numbered remote calls. Populate decodes a byte stream of
 * field and value pairs into the backing fields. Each update after the first clears those fields,
 * decodes the stream, and then fires Changed. The getters return the backing fields through Read.
 * RemoveRules and CreateRule serialize their arguments inside a Post callback and pass the bytes
 * to CallMethod.
 */
#pragma warning disable 109

using System;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Base;
using Base;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;

// This PEQRemixProxy type is a proxy for a remote broker object.
// It caches the remote object's properties, raises Changed when they are
// refreshed, and forwards method calls to the remote side, invoking the
// result callbacks on the caller's context.

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_PEQRemix_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQRemix_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.PEQRemix
	{
		readonly IRemotingContext _cx;
		/// <summary>
		/// Every CallMethod is addressed to this id, and the ObjectId property reports it.
		/// </summary>
		readonly long _oid;

		DataList<PEQRemixRule> _backing__Eldelin_Broker_Api_PEQRemix_rules;
		DataList<DspChannel> _backing__Eldelin_Broker_Api_PEQRemix_channels;

		internal Eldelin_Broker_Api_PEQRemix_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_PEQRemix_Proxy Copy()
		{
			// MemberwiseClone is shallow, so the copy shares the same DataList instances rather
			// than copies of them.
			var result = (Eldelin_Broker_Api_PEQRemix_Proxy)MemberwiseClone();
			return result;
		}

		IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
		long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

		/// <summary>
		/// Clearing both lists first means a later update that omits a field leaves it null rather
		/// than keeping the old list.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_PEQRemix_rules = null;
			_backing__Eldelin_Broker_Api_PEQRemix_channels = null;
		}

		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// The first Populate fills a fresh proxy, so it skips the clear and raises no Changed
			// event.
			if (!initial)
			{
				WriteBarrier(false);
				Reset();
			}
			int field;
			// The wire field number indexes props, and a zero number ends the record. For example,
			// a stream holding 2, then a value, then 0 maps props[2].LocalId to a slot, reads one
			// value and stops.
			while ((field = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				var p = props[field];
				switch (p.LocalId)
				{
					// An unmapped LocalId still has its value consumed by Skip, so pos stays
					// aligned for the next field number.
					default:
						p.Skip(r, ref pos);
						break;

					case 1: //_backing__Eldelin_Broker_Api_PEQRemix_rules
					{
						_backing__Eldelin_Broker_Api_PEQRemix_rules = (DataList<PEQRemixRule>)_cx.GetObject(r, ref pos);
					}
					break;

					case 2: //_backing__Eldelin_Broker_Api_PEQRemix_channels
					{
						_backing__Eldelin_Broker_Api_PEQRemix_channels = (DataList<DspChannel>)_cx.GetObject(r, ref pos);
					}
					break;
				}
			}

			if (!initial)
			{
				FireEvent(Eldelin_Broker_Api_PEQRemix_ChangedEvent, h => h((PEQRemix)this));
			}
		}

		void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			// No event ids are mapped, so any eid throws.
			switch (eid)
			{
				default:
					throw new MissingEventException("unknown event id: " + eid.ToString());
			}
		}

		/// <summary>
		/// This single static object is the key that AddHandler, RemoveHandler and FireEvent use
		/// for Changed.
		/// </summary>
		static Eldelin.Concurrency.Event<System.Action<PEQRemix>> Eldelin_Broker_Api_PEQRemix_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<PEQRemix>>();

		event System.Action<PEQRemix> PEQRemix.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_PEQRemix_ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_PEQRemix_ChangedEvent, value); }
		}

		void PEQRemix.RemoveRules(IList<PEQRemixRule> rules, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					// Only this call wraps its arguments in a length prefix: the count, then each
					// rule. The marker bm returned here must be passed back to EndLengthPrefix. A
					// null rules list throws inside the posted delegate, not at the call site.
					var bm = RemotingUtils.BeginLengthPrefix(ms);
					RemotingUtils.WriteInteger(rules.Count, ms);
					foreach (var v in rules)
					{
						_cx.PutObject(v, ms, false);
					}
					RemotingUtils.EndLengthPrefix(ms, bm);
					// 404 is RemoveRules and 405 is CreateRule on the remote side. The cached
					// Rules list changes only when a later Populate arrives.
					_cx.CallMethod(_oid, 404, ms.ToArray(), result =>
					{
						// The remote call is sent even when cb_result is null; in that case its
						// result is dropped.
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}
		void PEQRemix.CreateRule(PEQRemixRuleCreate data, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					_cx.PutObject(data, ms, false);
					_cx.CallMethod(_oid, 405, ms.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}

		DataList<PEQRemixRule> PEQRemix.Rules { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemix_rules); } }
		DataList<DspChannel> PEQRemix.Channels { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemix_channels); } }
	}
}
