using System;
using System.Collections.Generic;
using System.Diagnostics;
using Messaging;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
	/// <summary>
	/// There used to be a generic subscribe request in this system, but hugely
	/// overgeneric things are hard to reason about, and all subscribes used the
	/// exact same response. SubscribeRequest has specialized solely on notification
	/// type, and this class implemements the necessary handlers to make that work.
	/// </summary>
	public class LegacySubscriptionManager {
		/// <summary>
		/// Sends under the lock, so a slow SendResponse holds up every subscribe and unsubscribe.
		/// </summary>
		public static void Broadcast(IMessage category, IMessage m) {
			lock (_subscriptions) {
				Dictionary<Guid, IRequestContext> l;
				if (_subscriptions.TryGetValue(category.MessageTypeName, out l)) {
					foreach (var s in l.Values) {
						s.SendResponse(m);
					}
				}
			}
		}
		/// <summary>
		/// Each subscription gets its own Guid, so one context may subscribe to the same category
		/// several times.
		/// </summary>
		public static void ProcessRequest(IRequestContext cx, Eldelin.Msg.Common.SubscribeRequest m) {
			lock (_subscriptions) {
				var category = m.Category.MessageTypeName;
				Dictionary<Guid, IRequestContext> l;
				if (!_subscriptions.TryGetValue(m.Category.MessageTypeName, out l)) {
					l = new Dictionary<Guid, IRequestContext>();
					_subscriptions[category] = l;
				}
				var guid = Guid.NewGuid();
				l[guid] = cx;
				// Removes the subscription when the context dies and drops the category once it
				// has no subscribers, keeping both maps in step.
				cx.Died += (r) => {
					lock (_subscriptions) {
						Debug.WriteTrace("Killing subscription "+guid+" to "+category);
						if (_subscriptions.ContainsKey(category)) {
							_subscriptions[category].Remove(guid);
							if (_subscriptions[category].Count == 0) {
								_subscriptions.Remove(category);
							}
							_allrequests.Remove(guid);
						}
					}
				};
				_allrequests[guid] = category;
				cx.SendResponse(new Eldelin.Msg.Common.SubscribeResponse { Id=guid });
			}
		}
		public static void ProcessRequest(IRequestContext cx, Eldelin.Msg.Common.UnsubscribeRequest m){
			lock (_subscriptions) {
				string category;
				// Unknown or already removed ids are ignored and no response is sent.
				if (!_allrequests.TryGetValue(m.Id, out category))
					return;
				IRequestContext ctxt;
				// The subscribed context gets an UnsubscribeResponse as well as the requester,
				// which may be a different context.
				if (_subscriptions[category].TryGetValue(m.Id,out ctxt)) {
					ctxt.SendResponse(new Eldelin.Msg.Common.UnsubscribeResponse());
				}
				cx.SendResponse(new Eldelin.Msg.Common.UnsubscribeResponse());
				_allrequests.Remove(m.Id);
				_subscriptions[category].Remove(m.Id);
				if (_subscriptions[category].Count == 0) {
					_subscriptions.Remove(category);
				}
			}
		}
		/// <summary>
		/// Both maps are guarded by locking _subscriptions; _allrequests maps each Guid back to its
		/// category.
		/// </summary>
		static Dictionary<string,Dictionary<Guid,IRequestContext>> _subscriptions = new Dictionary<string,Dictionary<Guid, IRequestContext>>();
		static Dictionary<Guid,string> _allrequests = new Dictionary<Guid,string>();
	}

}
