/*
 * Tracks open subscriptions under a new Guid each, tied to the request context and a callback run
 * when the subscription ends. Establish must be called on a thread with a SynchronizationContext,
 * because when the request context dies, Cancel is posted back to that context. Cancel sends a
 * cancellation response, forgets the entry and invokes the callback, all while holding the lock on
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Eldelin.Msg;
using Eldelin.Msg.Common;
using Eldelin;
using Zalsabex.Broker;
using Messaging;

namespace Zalsabex.Broker
{
    public class SubscriptionManager
    {
        public delegate void SubscriptionDiedDelegate(Guid g, IRequestContext cx);

        Dictionary<Guid, Pair<IRequestContext, SubscriptionDiedDelegate>> _subscriptions = new Dictionary<Guid,Pair<IRequestContext,SubscriptionDiedDelegate>>();

        public bool Cancel(Guid g)
        {
            lock (_subscriptions)
            {
                Pair<IRequestContext, SubscriptionDiedDelegate> __cx;

                // A second Cancel for the same Guid finds nothing and returns false, so the
                // response and the callback run once per subscription.
                if (_subscriptions.TryGetValue(g, out __cx))
                {
                    __cx.First.SendResponse(new SubscriptionCanceledResponse());
                    _subscriptions.Remove(g);
                    __cx.Second(g, __cx.First);
                    return true;
                }
                else
                    return false;
            }
        }

        public Guid Establish(IRequestContext cx, SubscriptionDiedDelegate ondestroy)
        {
            lock (_subscriptions)
            {
                var scx = SynchronizationContext.Current;
                if (scx == null)
                    throw new InvalidOperationException();

                var ret = Guid.NewGuid();

                // The handler does not cancel directly; it posts Cancel for the captured Guid
                // through the saved context.
                cx.Died += delegate(IRequestContext x)
                           {
                               if (scx != null)
                                   scx.Post(delegate { Cancel(ret); }, null);
                               else
                                   throw new InvalidOperationException();
                           };

                _subscriptions[ret] = new Pair<IRequestContext, SubscriptionDiedDelegate>(cx, ondestroy);

                return ret;
            }
        }
    }
}
