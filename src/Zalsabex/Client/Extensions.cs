/*
 * Extension helpers: in-place removal on any IList, wrapping a sequence as a ListDataSource, and
 * checks of a broker against the local broker.
 */
using System;
using System.Collections.Generic;

using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Zalsabex.Client
{
    public static class Extensions
    {
        /// <summary>
        /// Compacts in place. i is the next write slot, each kept item moves down to it, and the
        /// leftover tail is then cut from the end. Example: [a,b,c,d] with b removed gives c at 1
        /// and d at 2, and index 3 is then removed.
        /// </summary>
        public static void RemoveAll<T>(this IList<T> instance, Predicate<T> predicate)
        {
            ArgumentNullException.ThrowIfNull(instance, nameof(instance));
            ArgumentNullException.ThrowIfNull(predicate, nameof(predicate));

            // Arrays are fixed-size and cannot RemoveAt, so they are refused up front, before any
            // element is moved.
            if (instance is T[])
            {
                throw new NotSupportedException(); //Collection is read-only.
            }

            var i = 0;
            for (var j = 0; j < instance.Count; j++)
            {
                var item = instance[j];
                if (predicate(item))
                    continue;
                if (j != i)
                    instance[i] = item;
                ++i;
            }
            if (i != instance.Count)
                for (var j = instance.Count - 1; j >= i; j--)
                    instance.RemoveAt(j);
        }
        
        public static ListDataSource<T> ToListDataSource<T>(this IEnumerable<T> e)
        {
            return new ListDataSource<T>(e);
        }
        
        /// <summary>
        /// IsLocal matches on MachineId, while IsRemote matches on BrokerId, so each answers its
        /// own question and neither is simply the negation of the other.
        /// </summary>
        public static bool IsLocal(this Zalsabex.Broker.Api.Broker broker) { return broker.MachineId == RootBase.Instance.LocalBroker.MachineId;  }
        public static bool IsRemote(this Zalsabex.Broker.Api.Broker broker) { return broker.BrokerId != RootBase.Instance.LocalBroker.BrokerId; }
    }
}
