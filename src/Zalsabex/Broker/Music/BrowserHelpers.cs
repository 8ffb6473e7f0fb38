/*
 * Loads a page of browser items. For each item in the offset/count window that is neither loaded
 * nor loading, it marks the item as loading and tries the cache callback; a cached value ends the
 * load at once, and the rest are batched into one loader call. Every item that began loading is
 * then ended, either with its value or with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
   public static class BrowserHelpers
   {
      /// <summary>
      /// Loads values for a batch of ids; any id missing from the returned dictionary ends its item
      /// with null.
      /// </summary>
      public delegate Task<Result<IDictionary<Sooid, TValue>>> LoadFunction<TValue>(IList<Sooid> sooids);

      public static async Task<Result> Load<TItem, TValue>(
         int offset, int count, IList<TItem> items, LoadFunction<TValue> loader, Func<Sooid, TValue> cb_cacheload) where TItem : IBrowserItem<TValue>
         where TValue : class
      {
         List<Sooid> toload = new List<Sooid>();
         List<TItem> tloc = new List<TItem>();
         foreach (TItem item in items.Skip(offset).Take(count))
         {
            if (!item.IsLoaded && !item.IsLoading)
            {
               item.BeginLoad();

               TValue cached_value = cb_cacheload(item.ItemId);
               if (cached_value != null)
               {
                  item.EndLoad(cached_value);
               }
               else
               {
                  toload.Add(item.ItemId);
                  tloc.Add(item);
               }
            }
         }

         if (tloc.Count > 0)
         {
            // A network timeout retries the same batch at once, with no limit on attempts. Any
            // other failure ends every pending item with null and returns that failure.
            while (true)
            {
               Result<IDictionary<Sooid, TValue>> r = await loader(toload);
               if (r.Status == Status.NetworkTimeout)
                  continue;

               if (!r.IsSuccess)
               {
                  foreach (TItem t in tloc)
                     t.EndLoad(null);

                  return new Result<IList<TItem>>(r);
               }

               foreach (TItem t in tloc)
               {
                  TValue tvalue;
                  if (r.Value.TryGetValue(t.ItemId, out tvalue))
                     t.EndLoad(tvalue);
                  else
                     t.EndLoad(null);
               }

               return r;
            }
         }

         // Reached when every item in the window was already loaded, already loading, or served
         // from the cache.
         return new Result(Status.Success);
      }
   }
}
