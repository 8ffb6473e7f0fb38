/*
 * Independent extension helpers shared by the client models. None of them keeps state, and each
 * works only on its arguments.
 */
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using System.Collections.Generic;
using System;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Client.Models
{
    public static class Extensions
    {
        /// <summary>
        /// The calendar day of the time, as it reads in the time's own kind.
        /// </summary>
        public static NullDate ToNullDate(this DateTime dt)
        {
            return new NullDate(dt);
        }

        /// <summary>
        /// No time is no date.
        /// </summary>
        public static NullDate ToNullDate(this DateTime? dt)
        {
            return dt.HasValue ? new NullDate(dt.Value) : null;
        }

        /// <summary>
        /// Makes the collection hold exactly the given items. The items are read first, so they may
        /// be computed from the collection itself.
        /// </summary>
        public static void Replace<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            var list = new List<T>(items);
            collection.Clear();
            foreach (var item in list)
                collection.Add(item);
        }

        /// <summary>
        /// A zero AvatarCount ends the chain, so PhotoCount is read only when AvatarCount is null.
        /// With AvatarCount 0 and PhotoCount 3, the result falls back to HasLegacyImage.
        /// </summary>
        public static bool HasImagesFalseNegativesOk(this PerformerLite performer)
        {
            if ((performer.AvatarCount ?? performer.PhotoCount ?? 0) > 0)
            {
                return true;
            }
            return performer.HasLegacyImage;
        }

        /// <summary>
        /// Builds one section per run of equal consecutive keys, so items should arrive sorted by
        /// key. For example, keys A, A, B, A with offset 2 give a blank section of 2, then A of 2,
        /// B of 1 and A of 1.
        /// </summary>
        public static System.IDataSource BuildSections<TItem>(this IEnumerable<TItem> items, int offset, Func<TItem, string> cb_key, Func<string, string> cb_shortener)
        {
            string lastkey = null;
            string lastkeyshort = null;
            int count = 0;
            var ret = new ListDataSource<DynamicListSection>();

            // Closes the current run. The zero check avoids an empty section at the first key
            // change and when there are no items.
            void Flush()
            {
                if (count == 0)
                {
                    return;
                }
                ret.Add(new DynamicListSection() { Label = lastkey, ShortLabel = lastkeyshort, ItemCount = count });
                count = 0;
            }

            // A leading unlabelled section covers the offset rows that come before the first item.
            if (offset != 0)
            {
                ret.Add(new DynamicListSection() { Label = "", ShortLabel = "", ItemCount = offset });
            }

            foreach (var item in items)
            {
                var key = cb_key(item);
                var keyshort = cb_shortener(key);
                if (key != lastkey)
                {
                    Flush();
                }
                count++;
                lastkey = key;
                // Each section's short label comes from the last item of its run.
                lastkeyshort = keyshort;
            }

            Flush();
            return ret;
        }

        /// <summary>
        /// Returns null for a null object; otherwise reads the three fields by their JSON keys.
        /// </summary>
        public static ZalsabexBridgeVersion ToZalsabexBridgeVersion(this object jobj)
        {
            if (jobj == null)
            {
                return null;
            }

            return new() { MachineValue = jobj.GetInt("machine_value"), DisplayValue = jobj.GetString("display_value"), Branch = jobj.GetString("branch") };
        }
    }
}
