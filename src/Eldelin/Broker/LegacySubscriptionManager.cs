/*
 * Tracks publish/subscribe registrations in process-wide static maps and fans broadcast messages
 * out to the subscribed request contexts. A SubscribeRequest files the caller's context under the
 * category's MessageTypeName with a fresh Guid, returns that Guid in a SubscribeResponse, and
 * hooks the context's Died event so the entry is removed when the connection dies. An
 * UnsubscribeRequest uses the Guid to find and remove the entry. Every read and write of both maps
 * happens under a lock on _subscriptions, which keeps them consistent across threads.
 */
using Eldelin.Msg.Common;
using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Broker
{
    public class LegacySubscriptionManager
    {
        /// <summary>
        /// Maps a category's MessageTypeName to its live subscriptions, each keyed by the Guid
        /// given to the subscriber; both removal paths drop a bucket once it empties, so a category
        /// key exists only while it has subscribers.
        /// </summary>
        private static Dictionary<string, Dictionary<Guid, IRequestContext>> _subscriptions = new Dictionary<string, Dictionary<Guid, IRequestContext>>();

        /// <summary>
        /// Reverse index from subscription Guid to category name, so an unsubscribe that carries
        /// only the Id can find its bucket.
        /// </summary>
        private static Dictionary<Guid, string> _allrequests = new Dictionary<Guid, string>();

        /// <summary>
        /// Sends m to every context subscribed under category's MessageTypeName; a category with no
        /// subscribers sends nothing.
        /// </summary>
        public static void Broadcast(IMessage category, IMessage m)
        {
            // Sending inside the lock stops another thread's subscribe or Died cleanup from
            // changing the bucket while it is being enumerated.
            lock (_subscriptions)
            {
                Dictionary<Guid, IRequestContext> requests;
                if (_subscriptions.TryGetValue(category.MessageTypeName, out requests))
                {
                    Dictionary<Guid, IRequestContext>.ValueCollection.Enumerator enumerator = requests.Values.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.SendResponse(m, false);
                    }
                }
            }
        }

        public static void ProcessRequest(IRequestContext cx, SubscribeRequest m)
        {
            lock (_subscriptions)
            {
                string category = m.Category.MessageTypeName;
                Dictionary<Guid, IRequestContext> category_subs;
                if (!_subscriptions.TryGetValue(m.Category.MessageTypeName, out category_subs))
                {
                    category_subs = new Dictionary<Guid, IRequestContext>();
                    _subscriptions[category] = category_subs;
                }
                Guid subid = Guid.NewGuid();
                category_subs[subid] = cx;
                // When the subscriber's context dies, this removes its Guid from both maps and
                // drops the category if it is left empty; the captured subid and category tie each
                // handler to exactly one subscription.
                cx.Died += (IRequestContext _) => 
                {
                    lock (_subscriptions)
                    {
                        string s = "Killing subscription ";
                        Guid guid = subid;
                        string str = s + guid.ToString() + " to " + category;
                        Debug.WriteTrace(str);
                        if (_subscriptions.ContainsKey(category))
                        {
                            _subscriptions[category].Remove(subid);
                            if (_subscriptions[category].Count == 0)
                            {
                                _subscriptions.Remove(category);
                            }
                            _allrequests.Remove(subid);
                        }
                    }
                };
                // The client learns its Guid only from this response and must send it back in an
                // UnsubscribeRequest to cancel.
                _allrequests[subid] = category;
                cx.SendResponse(new SubscribeResponse()
                {
                    Id = subid
                }, false);
            }
        }

        public static void ProcessRequest(IRequestContext cx, UnsubscribeRequest m)
        {
            lock (_subscriptions)
            {
                string category;
                // An unknown Id, including one already removed by an earlier unsubscribe or by the
                // Died handler, is ignored and the caller gets no response.
                if (_allrequests.TryGetValue(m.Id, out category))
                {
                    IRequestContext request;
                    if (_subscriptions[category].TryGetValue(m.Id, out request))
                    {
                        // While the subscription is still registered, both the subscriber's own
                        // context and the requester receive an UnsubscribeResponse.
                        request.SendResponse(new UnsubscribeResponse());
                        cx.SendResponse(new UnsubscribeResponse());
                    }
                    else
                    {
                        cx.SendResponse(new UnsubscribeResponse());
                    }
                    _allrequests.Remove(m.Id);
                    _subscriptions[category].Remove(m.Id);
                    if (_subscriptions[category].Count == 0)
                    {
                        _subscriptions.Remove(category);
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }
}
