/*
 * Mirrors one remote rule object by holding its two channel references, its gain value and its
 * phase flag, and sends four setter calls to the remote side. Populate reads a stream of field
 * numbers and values until it reaches a zero field number. Each number is mapped through props to
 * a local slot, and each value is decoded with the reader that matches that slot's type. Updates
 * after the first reset every field before decoding and raise Changed afterwards. The setters
 * never touch the backing fields, so the getters keep returning the old values until the next
 * Populate arrives.
 */
#pragma warning disable 109

using System;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Base;
using Base;
using Zalsabex.Broker.Api;
using System.Linq;

// This PEQRemixRuleProxy type is a proxy for a remote broker object.
// It caches the remote object's properties, raises Changed when they are
// refreshed, and forwards method calls to the remote side, invoking the
// result callbacks on the caller's context.

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_PEQRemixRule_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQRemixRule_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.PEQRemixRule
	{
		readonly IRemotingContext _cx;
		/// <summary>
		/// Every setter call is addressed to this id.
		/// </summary>
		readonly long _oid;

		DspChannel _backing__Eldelin_Broker_Api_PEQRemixRule_inputchannel;
		DspChannel _backing__Eldelin_Broker_Api_PEQRemixRule_outputchannel;
		double _backing__Eldelin_Broker_Api_PEQRemixRule_gaindb;
		bool _backing__Eldelin_Broker_Api_PEQRemixRule_invertphase;

		internal Eldelin_Broker_Api_PEQRemixRule_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_PEQRemixRule_Proxy Copy()
		{
			// MemberwiseClone is shallow, so the copy shares the same DspChannel references.
			var result = (Eldelin_Broker_Api_PEQRemixRule_Proxy)MemberwiseClone();
			return result;
		}

		IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
		long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

		/// <summary>
		/// After a reset, any field absent from the next update reads as null, 0.0 or false instead
		/// of its previous value.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_PEQRemixRule_inputchannel = null;
			_backing__Eldelin_Broker_Api_PEQRemixRule_outputchannel = null;
			_backing__Eldelin_Broker_Api_PEQRemixRule_gaindb = default(double);
			_backing__Eldelin_Broker_Api_PEQRemixRule_invertphase = default(bool);
		}

		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// The initial fill skips the reset and raises no Changed event, because there is no
			// earlier state to replace.
			if (!initial)
			{
				WriteBarrier(false);
				Reset();
			}
			int field;
			// The field number read from the stream indexes props, and LocalId picks the backing
			// field. For example, if props[5].LocalId is 3, the next value is read as a double
			// into the gain field. A zero field number ends the loop.
			while ((field = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				var p = props[field];
				switch (p.LocalId)
				{
					default:
						// Unknown fields are skipped with Skip so that pos lands on the next field
						// number. Without this, the rest of the record would be misread.
						p.Skip(r, ref pos);
						break;

					case 1: //_backing__Eldelin_Broker_Api_PEQRemixRule_inputchannel
					{
						_backing__Eldelin_Broker_Api_PEQRemixRule_inputchannel = (DspChannel)_cx.GetObject(r, ref pos);
					}
					break;

					case 2: //_backing__Eldelin_Broker_Api_PEQRemixRule_outputchannel
					{
						_backing__Eldelin_Broker_Api_PEQRemixRule_outputchannel = (DspChannel)_cx.GetObject(r, ref pos);
					}
					break;

					case 3: //_backing__Eldelin_Broker_Api_PEQRemixRule_gaindb
					{
						// The gain is decoded as a raw double, with no range check applied here.
						_backing__Eldelin_Broker_Api_PEQRemixRule_gaindb = RemotingUtils.ReadDouble(r, ref pos);
					}
					break;

					case 4: //_backing__Eldelin_Broker_Api_PEQRemixRule_invertphase
					{
						_backing__Eldelin_Broker_Api_PEQRemixRule_invertphase = RemotingUtils.ReadBoolean(r, ref pos);
					}
					break;
				}
			}

			// Changed fires only after every field has been decoded, so handlers see the complete
			// new state.
			if (!initial)
			{
				FireEvent(Eldelin_Broker_Api_PEQRemixRule_ChangedEvent, h => h((PEQRemixRule)this));
			}
		}

		void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			// This type has no remote events, so any event id sent to it throws
			// MissingEventException.
			switch (eid)
			{
				default:
					throw new MissingEventException("unknown event id: " + eid.ToString());
			}
		}

		/// <summary>
		/// One static key is shared by all instances and used with AddHandler, RemoveHandler and
		/// FireEvent.
		/// </summary>
		static Eldelin.Concurrency.Event<System.Action<PEQRemixRule>> Eldelin_Broker_Api_PEQRemixRule_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<PEQRemixRule>>();

		event System.Action<PEQRemixRule> PEQRemixRule.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_PEQRemixRule_ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_PEQRemixRule_ChangedEvent, value); }
		}

		void PEQRemixRule.SetInputChannel(DspChannel input_channel, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					// The channel setters encode their argument with PutObject. The gain setter
					// uses WriteDouble and the phase setter uses WriteBoolean. None of the four
					// adds a length prefix, unlike RemoveRules.
					_cx.PutObject(input_channel, ms, false);
					// 406 to 409 are the remote method ids for the four setters; they must match
					// the remote side.
					_cx.CallMethod(_oid, 406, ms.ToArray(), result =>
					{
						// A null cb_result still sends the call but ignores its result. A non-null
						// one is posted back through clientcx, the context passed into the Post
						// callback.
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}
		void PEQRemixRule.SetOutputChannel(DspChannel output_channel, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					_cx.PutObject(output_channel, ms, false);
					_cx.CallMethod(_oid, 407, ms.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}
		void PEQRemixRule.SetGainDb(double gain_db, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					RemotingUtils.WriteDouble(gain_db, ms);
					_cx.CallMethod(_oid, 408, ms.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}
		void PEQRemixRule.SetInvertPhase(bool invert_phase, global::Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var ms = new MemoryStream())
				{
					RemotingUtils.WriteBoolean(invert_phase, ms);
					_cx.CallMethod(_oid, 409, ms.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new global::Base.Result(result)));
					});
				}
			});
		}

		/// <summary>
		/// Each getter reads its backing field through Read, so it reflects the last Populate and
		/// not any pending setter call.
		/// </summary>
		DspChannel PEQRemixRule.InputChannel { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemixRule_inputchannel); } }
		DspChannel PEQRemixRule.OutputChannel { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemixRule_outputchannel); } }
		double PEQRemixRule.GainDb { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemixRule_gaindb); } }
		bool PEQRemixRule.InvertPhase { get { return Read(self => self._backing__Eldelin_Broker_Api_PEQRemixRule_invertphase); } }
	}
}
