/*
 * Tracks subscriptions by a new Guid, pairing each request context with a callback. Establish must
 * run where a SynchronizationContext is current. When the context reports Died, Cancel is posted
 * back to that context. Cancel sends a SubscriptionCanceledResponse, removes the entry and then
 * invokes the callback, all under the dictionary lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Eldelin.Core;
using Eldelin.ServiceBase;

namespace Eldelin.Broker
{
    public class SubscriptionManager
	{
		private Dictionary<Guid, Pair<IRequestContext, SubscriptionDiedDelegate>> _subscriptions = new Dictionary<Guid, Pair<IRequestContext, SubscriptionDiedDelegate>>();

	    public delegate void SubscriptionDiedDelegate(Guid g, IRequestContext cx);

        public bool Cancel(Guid g)
		{
			lock (_subscriptions)
			{
				Pair<IRequestContext, SubscriptionDiedDelegate> cx;

				if (_subscriptions.TryGetValue(g, out cx))
				{
					cx.First.SendResponse(new Msg.Common.SubscriptionCanceledResponse());
					_subscriptions.Remove(g);
					cx.Second(g, cx.First);
					return true;
				}
			}
			// An unknown or already cancelled Guid returns false, so a Died post after an explicit
			// Cancel has no effect.
			return false;
		}

		public Guid Establish(IRequestContext cx, SubscriptionManager.SubscriptionDiedDelegate ondestroy)
		{
			lock (_subscriptions)
			{
				SynchronizationContext scx = SynchronizationContext.Current;
				if (scx == null) { throw new InvalidOperationException(); }

				var ret = System.Guid.NewGuid();

				cx.Died += delegate(IRequestContext s)
				{
					if (scx != null)
					{
						scx.Post(r => Cancel(ret), null);
					}
					else
					{
						throw new InvalidOperationException();
					}
				};

				_subscriptions[ret] = new Pair<IRequestContext, SubscriptionDiedDelegate>(cx, ondestroy);

				return ret;
			}
		}
    }
}
